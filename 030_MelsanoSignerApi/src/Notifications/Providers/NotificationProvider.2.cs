/*
 * Enumerations for notification providers: the delivery channel, where the configuration and
 * secret come from, failure categories, and the kinds of fields a provider exposes. Channel and
 * failure members carry short codes through the Code attribute. The other enums rely on implicit
 * numbering from zero.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Notifications.Providers
{
    public enum NotificationChannel
    {
        [Melsano.DataAnnotations.Code("SMS")]
        Sms,
        [Melsano.DataAnnotations.Code("EML")]
        Email
    }

    public enum NotificationProviderSecretState
    {
        Empty,
        AppSettings,
        Ui,
        // Members the site uses that this version lacked (appended).
        NotConfigured,
        /// <summary>
        /// Implicit numbering gives NotConfigured the value 3 and Stored the value 4, after Empty
        /// 0, AppSettings 1 and Ui 2.
        /// </summary>
        Stored
    }

    public enum NotificationProviderOrigin
    {
        AppSettings,
        AppSettingsOverridden,
        Ui,
        // Members the site uses that this version lacked (appended).
        Created,
        Overridden
    }

    public enum NotificationFailureKind
    {
        [Melsano.DataAnnotations.Code("AUT")]
        Authentication,
        [Melsano.DataAnnotations.Code("OTH")]
        Other
    }

    public enum NotificationProviderFieldKind
    {
        Text,
        Number,
        Boolean,
        Secret,
        Select,
        Dictionary
    }
}
