/*
 * Issuer settings with one token duration, 30 days by default, which can also be set as a day
 * count, so 0.5 stores 12 hours.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Grant.Id.Client;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class IssuerConfig
    {
        public TimeSpan TokenDuration { get; set; } = TimeSpan.FromDays(30);

        public double TokenDurationDays
        {
            get => TokenDuration.TotalDays;
            set => TokenDuration = TimeSpan.FromDays(value);
        }
    }
}
