/*
 * Holds lifetimes for sessions, tickets and the default access token. Each TimeSpan has a numeric
 * twin over the same value, but the units differ. The recovery, authorization, ticket and
 * access-token twins are in seconds, while the certificate issue, certificate usage and SMS
 * session twins are in minutes. Whichever member of a pair is assigned last wins.
 */
using System;

namespace Melsano.Psc.Site.Configuration
{
    public class LifetimesConfig
    {
        public TimeSpan AccountRecoverySession { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan CertificateIssueSession { get; set; } = TimeSpan.FromMinutes(60);
        public TimeSpan CertificateUsageSession { get; set; } = TimeSpan.FromMinutes(60);
        public TimeSpan SmsAuthenticationSession { get; set; } = TimeSpan.FromMinutes(60);
        public TimeSpan CertificateAuthorizationSession { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan PinPukCardTicket { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan PendingSignatureDocumentTicket { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan DefaultAccessToken { get; set; } = TimeSpan.FromMinutes(60);

        #region Extensions
        /// <summary>
        /// Example: the five-minute default reads back as 300, and setting 600 makes it ten
        /// minutes.
        /// </summary>
        public double AccountRecoverySessionSeconds
        {
            get { return AccountRecoverySession.TotalSeconds; }
            set { AccountRecoverySession = TimeSpan.FromSeconds(value); }
        }

        /// <summary>
        /// This twin is in minutes, not seconds: setting 90 gives an hour and a half, and the
        /// sixty-minute default reads back as 60.
        /// </summary>
        public double CertificateIssueSessionMinutes
        {
            get { return CertificateIssueSession.TotalMinutes; }
            set { CertificateIssueSession = TimeSpan.FromMinutes(value); }
        }

        public double CertificateUsageSessionMinutes
        {
            get { return CertificateUsageSession.TotalMinutes; }
            set { CertificateUsageSession = TimeSpan.FromMinutes(value); }
        }

        public double SmsAuthenticationSessionMinutes
        {
            get { return SmsAuthenticationSession.TotalMinutes; }
            set { SmsAuthenticationSession = TimeSpan.FromMinutes(value); }
        }

        public double CertificateAuthorizationSessionSeconds
        {
            get { return CertificateAuthorizationSession.TotalSeconds; }
            set { CertificateAuthorizationSession = TimeSpan.FromSeconds(value); }
        }

        public double PinPukCardTicketSeconds
        {
            get { return PinPukCardTicket.TotalSeconds; }
            set { PinPukCardTicket = TimeSpan.FromSeconds(value); }
        }

        public double PendingSignatureDocumentTicketSeconds
        {
            get { return PendingSignatureDocumentTicket.TotalSeconds; }
            set { PendingSignatureDocumentTicket = TimeSpan.FromSeconds(value); }
        }

        /// <summary>
        /// This twin is in seconds again: 3600 equals the sixty-minute default, and a value of 60
        /// means one minute, not one hour.
        /// </summary>
        public double DefaultAccessTokenSeconds
        {
            get { return DefaultAccessToken.TotalSeconds; }
            set { DefaultAccessToken = TimeSpan.FromSeconds(value); }
        }
        #endregion
    }
}
