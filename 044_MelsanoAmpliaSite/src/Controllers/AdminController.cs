/*
 * Serves two admin JSON endpoints under api/admin. One lists every configured key store and marks
 * the configured default. The other reports the data-protection application discriminator. Each
 * action is gated by a RequirePermission attribute, and the dependencies passed to the constructor
 * are only read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net.Http.Headers;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Admin;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.Amplia.Site.Controllers
{
    /// <summary>
    /// Hidden from API explorer descriptions, so these routes stay out of generated API
    /// documentation.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/admin")]
    public class AdminController : Controller
    {
        private readonly IOptions<Configuration.AmpliaConfig> ampliaConfigAccessor;
        private readonly IKeyStoreProvider keyStoreProvider;
        private readonly IKeyStoreConfigurationProvider keyStoreConfigurationProvider;
        private readonly ModelConverter modelConverter;
        private readonly IOptions<DataProtectionOptions> dataProtectionOptions;
        public AdminController(IOptions<Configuration.AmpliaConfig> ampliaConfigAccessor,
            IKeyStoreProvider keyStoreProvider,
            IKeyStoreConfigurationProvider keyStoreConfigurationProvider,
            ModelConverter modelConverter,
            IOptions<DataProtectionOptions> dataProtectionOptions)
        {
            this.ampliaConfigAccessor = ampliaConfigAccessor;
            this.keyStoreProvider = keyStoreProvider;
            this.keyStoreConfigurationProvider = keyStoreConfigurationProvider;
            this.modelConverter = modelConverter;
            this.dataProtectionOptions = dataProtectionOptions;
        }

        [RequirePermission(Permissions.KeyStores, false)]
        [HttpGet("key-stores")]
        public IEnumerable<KeyStoreModel> GetKeyStores()
        {
            // Builds one model per name the configuration provider returns, in that order; an
            // empty name list yields an empty list.
            var ks = new List<KeyStoreModel>();
            var defaultKeyStore = ampliaConfigAccessor.Value.DefaultKeyStore;
            foreach (var ksn in keyStoreConfigurationProvider.GetKeyStoreNames())
            {
                var k = keyStoreProvider.GetKeyStore(ksn);
                // The match against the configured default ignores case, so "Main" and "main" both
                // mark the store as default; if no default is configured, Equals(null) is false
                // and no store is flagged.
                var isDefault = ksn.Equals(defaultKeyStore, StringComparison.OrdinalIgnoreCase);
                ks.Add(modelConverter.ToModel(k, isDefault));
            }

            return ks;
        }

        /// <summary>
        /// For development
        /// </summary>
        [RequirePermission(Permissions.DebugHttpRequests, true)]
        [HttpGet("status")]
        public SystemStatus GetSystemStatus()
        {
            // The discriminator keeps this app's data-protection payloads apart from those of
            // other apps that share a key ring.
            return new SystemStatus
            {
                AppDiscriminator = dataProtectionOptions.Value.ApplicationDiscriminator,
            };
        }
    }
}
