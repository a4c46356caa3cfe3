using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.CertificateNotifications
{
    /// <summary>
    /// A notification shown to the holder of a certificate; a pending signature is one kind.
    /// </summary>
    public class CertificateNotificationData
    {
        [Required]
        public LocalizedString Name { get; set; }

        public LocalizedString Description { get; set; }

        public DateTimeOffset? ExpirationDate { get; set; }
    }
}
