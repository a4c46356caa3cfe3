/*
 * Holds TOTP parameters for mobile diagnostic codes: code length, period, verification window and
 * hash mode. PeriodSeconds edits Period, so 3600 matches the one-hour default.
 */
using OtpNet;
using System;

namespace Melsano.Psc.Site.Configuration
{
    public class MobileDiagnosticsCodeConfig
    {
        public int Length { get; set; } = 4;
        public TimeSpan Period { get; set; } = TimeSpan.FromMinutes(60);
        public int VerificationWindow { get; set; } = 1;
        public OtpHashMode HashMode { get; set; }

        #region Extensions
        public double PeriodSeconds
        {
            get { return Period.TotalSeconds; }
            set { Period = TimeSpan.FromSeconds(value); }
        }
        #endregion
    }
}
