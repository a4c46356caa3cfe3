namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Support chat settings the client needs.
    /// </summary>
    public class SupportChatConfigModel
    {

    }
}
