namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// What the unsubscribe page shows: the holder's first name, the masked address and the kind of
    /// notification being unsubscribed from.
    /// </summary>
    public class EmailUnsubscribeInfoModel
    {
        public string HolderFirstName { get; set; }
        public string MaskedEmailAddress { get; set; }
        public NotificationTypes NotificationType { get; set; }
    }
}
