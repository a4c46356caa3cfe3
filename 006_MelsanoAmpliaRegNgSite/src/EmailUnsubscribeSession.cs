/*
 * Session payload with an email address, the holder's first name and a notification type, rebuilt
 * from JSON by Deserialize.
 */
using System;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site;

public class EmailUnsubscribeSession : ApiSession
{
    /// <summary>
    /// 36500 days, about a century.
    /// </summary>
    public static readonly TimeSpan Validity = TimeSpan.FromDays(36500);

    public string EmailAddress { get; set; }
    public string HolderFirstName { get; set; }

    /// <summary>
    /// The enum is written and read as its member name, not its number.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public NotificationTypes NotificationType { get; set; }

    public static EmailUnsubscribeSession Deserialize(string serialized)
        => Newtonsoft.Json.JsonConvert.DeserializeObject<EmailUnsubscribeSession>(serialized);
}
