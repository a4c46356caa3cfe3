/*
 * Picks where cloud certificate providers are discovered for a signing session. When the Cloudhub
 * options report Cloudhub as enabled, discovery is handed entirely to the Cloudhub strategy.
 * Otherwise the trust services strategy is used, after it has been asked whether it can handle the
 * command. Either way, the result records which source answered along with its provider list.
 */
using System.Threading.Tasks;
using Melsano.Cloudhub.ClientCore;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.CloudCertificates;

public class CloudCertificateDiscoveryService {
    private readonly CloudhubDiscoveryStrategy cloudhub;
    private readonly TrustServicesDiscoveryStrategy trustServices;
    private readonly IOptions<CloudhubOptions> cloudhubConfig;
    private readonly ILogger<CloudCertificateDiscoveryService> logger;

    public CloudCertificateDiscoveryService(CloudhubDiscoveryStrategy cloudhub, TrustServicesDiscoveryStrategy trustServices, IOptions<CloudhubOptions> cloudhubConfig, ILogger<CloudCertificateDiscoveryService> logger) {
        this.cloudhub = cloudhub;
        this.trustServices = trustServices;
        this.cloudhubConfig = cloudhubConfig;
        this.logger = logger;
    }

    public async Task<CloudCertificateDiscoveryResult> DiscoverAsync(DiscoverCloudCertificatesCommand command) {
        // Cloudhub takes precedence: once it is enabled, the trust services strategy is never
        // consulted, even when Cloudhub returns no providers.
        if (cloudhubConfig.Value.IsCloudhubEnabled()) {
            return new CloudCertificateDiscoveryResult {
                Source = CloudCertificateSources.Cloudhub,
                Services = await cloudhub.DiscoverAsync(command),
            };
        }

        // When the trust services cannot handle the command, Services is an empty list rather than
        // null, and the result is still tagged as coming from the trust services.
        if (!trustServices.CanDiscover(command)) {
            logger.LogInformation("The trust services cannot discover providers for session {SessionId}, so none are offered", command.SessionId);
            return new CloudCertificateDiscoveryResult {
                Source = CloudCertificateSources.TrustServices,
                Services = new(),
            };
        }

        return new CloudCertificateDiscoveryResult {
            Source = CloudCertificateSources.TrustServices,
            Services = await trustServices.DiscoverAsync(command),
        };
    }
}
