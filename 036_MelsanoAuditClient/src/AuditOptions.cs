/*
 * Carries the endpoint, key, timeout, culture and certificate settings that the handler and
 * service read. TimeoutSeconds and CultureName are number and string views that convert to and
 * from the typed properties.
 */
using System;
using System.Globalization;

namespace Melsano.Audit.Client
{
    public class AuditOptions
    {
        public string Endpoint { get; set; }

        public string ApiKey { get; set; }

        public TimeSpan? Timeout { get; set; }

        public double? TimeoutSeconds
        {
            get => this.Timeout?.TotalSeconds;
            set => this.Timeout = value != null ? TimeSpan.FromSeconds(value.Value) : null;
        }

        public CultureInfo Culture { get; set; }

        public string CultureName
        {
            get => this.Culture?.Name;
            // An unknown culture name throws from the CultureInfo constructor, and a null or empty
            // name clears Culture.
            set => this.Culture = !String.IsNullOrEmpty(value) ? new CultureInfo(value) : null;
        }

        public bool DangerousAcceptAnyServerCertificate { get; set; }

        public string ServerCertificateThumbprint { get; set; }
    }
}
