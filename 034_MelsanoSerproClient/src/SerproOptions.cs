/*
 * Settings read through IOptions by the authenticator and the service. They cover credentials, the
 * base endpoint, how early to renew a token, and whether request and response bodies are logged.
 */
using System;

namespace Melsano.SerproClient
{
    public class SerproOptions
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string Endpoint { get; set; } = "https://gateway.apiserpro.serpro.gov.br";
        public TimeSpan TokenRenewAdvance { get; set; } = TimeSpan.FromMinutes(5);
        /// <summary>
        /// A seconds view of TokenRenewAdvance that binds from plain numbers; setting 120 makes the
        /// advance two minutes.
        /// </summary>
        public double TokenRenewAdvanceSeconds
        {
            get => TokenRenewAdvance.TotalSeconds;
            set => TokenRenewAdvance = TimeSpan.FromSeconds(value);
        }
        public bool EnableSensitiveDataLogging { get; set; }
    }
}
