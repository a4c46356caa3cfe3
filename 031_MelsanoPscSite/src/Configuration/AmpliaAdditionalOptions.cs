/*
 * Holds two extra Amplia client settings: a key store string and an optional subscription id.
 */
using Melsano.Amplia.Client;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.Psc.Site.Configuration
{
    public class AmpliaAdditionalOptions
    {
        public string KeyStore { get; set; }
        public Guid? SubscriptionId { get; set; }
    }
}
