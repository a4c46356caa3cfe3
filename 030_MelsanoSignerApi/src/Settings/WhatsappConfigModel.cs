namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// WhatsApp settings the client needs.
    /// </summary>
    public class WhatsappConfigModel
    {
        public bool EnableSendingRemindersViaLinkSharingOption { get; set; }
    }
}
