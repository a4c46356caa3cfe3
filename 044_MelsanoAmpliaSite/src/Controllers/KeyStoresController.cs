/*
 * Exposes one read-only endpoint, GET api/key-stores/clusters, that reports the state of the key
 * store clusters together with the location this code is running in. The controller keeps no state
 * of its own. Each request asks the injected monitor for the cluster states and the locator for
 * the current location, then packs both into one model.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.KeyStores;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers
{
    [Route("api/key-stores")]
    public class KeyStoresController : ControllerBase
    {
        private readonly IKeyStoreClusterMonitor keyStoreClusterMonitor;
        private readonly IExecutionLocator executionLocator;

        public KeyStoresController(
            IKeyStoreClusterMonitor keyStoreClusterMonitor,
            IExecutionLocator executionLocator)
        {
            this.keyStoreClusterMonitor = keyStoreClusterMonitor;
            this.executionLocator = executionLocator;
        }

        [HttpGet("clusters")]
        [RequirePermission(Permissions.KeyStoreManagement, true)]
        public KeyStoreClusterSetModel GetClusterStates()
        {
            return new KeyStoreClusterSetModel()
            {
                CurrentLocation = executionLocator.GetCurrentLocation(),
                Clusters = keyStoreClusterMonitor.GetClusterStates()
            };
        }
    }
}
