/*
 * Settings for an HTTP service client: endpoint, credentials, server certificate checks, a finger
 * quality threshold and a health check path that defaults to api/profile-info.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Grant.Id.Client;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class NorletraPSBioConfig : IHttpClientOptions
    {
        public string Endpoint { get; set; } 

        public TimeSpan TokenRenewAdvance { get; set; } = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Seconds view of TokenRenewAdvance: the default of 5 minutes reads as 300, and
        /// TokenExpiration below likewise reads as 900.
        /// </summary>
        public double TokenRenewAdvanceSeconds
        {
            get => TokenRenewAdvance.TotalSeconds;
            set => TokenRenewAdvance = TimeSpan.FromSeconds(value);
        }

        public TimeSpan TokenExpiration { get; set; } = TimeSpan.FromMinutes(15);
        public double TokenExpirationSeconds
        {
            get => TokenExpiration.TotalSeconds;
            set => TokenExpiration = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// Unlike the token durations, this one is set in days; the default reads as 30.
        /// </summary>
        public TimeSpan TcnExpiration { get; set; } = TimeSpan.FromDays(30);
        public double TcnExpirationDays
        {
            get => TcnExpiration.TotalDays;
            set => TcnExpiration = TimeSpan.FromDays(value);
        }

        public int FingerMinQualityScore { get; set; } = 25;

        public string Username { get; set; }

        public string Password { get; set; }

        public bool HealthCheckEnabled { get; set; } = true;
        public string HealthCheckPath { get; set; } = "api/profile-info";

        public string ServerCertificateThumbprint { get; set; }
        public bool DangerousAcceptAnyServerCertificate { get; set; }
    }
}
