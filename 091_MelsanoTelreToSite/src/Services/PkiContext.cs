/*
 * Turns encoded certificate bytes from the certificate repository into PKCertificate objects,
 * optionally decoding them against a certificate store built for the request's normal
 * subscription. That store holds the sub-CA and trusted-root certificates of the subscription and
 * of the root subscription. It is shared across requests through the memory cache, keyed by
 * subscription id, and kept in a field so later calls on the same instance reuse it. The external
 * decode variant reports decode format failures as an API error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Controllers;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Site.Configuration;

namespace Melsano.TelreTo.Site.Services {
    public class PkiContext {

        RequestContext requestContext;
        EntitiesRepository entitiesRepository;
        IMemoryCache memoryCache;
        IOptions<AppGeneralConfig> appConfig;
        CertificatesRepository certificatesRepository;

        public PkiContext(RequestContext requestContext, EntitiesRepository entitiesRepository, IMemoryCache memoryCache,
                          IOptions<AppGeneralConfig> appConfig, CertificatesRepository certificatesRepository) {
            this.requestContext = requestContext;
            this.entitiesRepository = entitiesRepository;
            this.memoryCache = memoryCache;
            this.appConfig = appConfig;
            this.certificatesRepository = certificatesRepository;
        }

        /// <summary>
        /// Once set, later calls skip both the subscription check and the cache lookup.
        /// </summary>
        ICertificateStore certificateStore;

        public async Task<ICertificateStore> GetCertificateStoreAsync() {
            if (certificateStore == null) {

                // Runs before RequestSubscription.Value is read on the next line, which needs a
                // subscription to be present.
                requestContext.EnsureNormalSubscriptionSpecified();
                Guid subId = requestContext.RequestSubscription.Value.NormalSubscriptionId;

                // The key embeds the subscription id, so each subscription gets its own cached
                // store; the expiration is set inside the factory, so it only applies when the
                // entry is created.
                var certStore = await memoryCache.GetOrCreateAsync<ICertificateStore>("CertificateStore:" + subId, async entry => {
                    var certStore1 = await getCertificateStoreAsync(subId);
                    entry.SetAbsoluteExpiration(appConfig.Value.CertificateStoreCacheDuration);
                    return certStore1;
                });
                certificateStore = certStore;
            }

            return certificateStore;
        }

        async Task<ICertificateStore> getCertificateStoreAsync(Guid subId) {
            // Rows of the root subscription are included too, so its sub-CAs and trusted roots are
            // part of every subscription's store.
            var subCAs = await entitiesRepository.SubCAs.Where(i => i.SubscriptionId == subId || i.SubscriptionId == SubscriptionSpecifier.Root.DbSubscriptionId).ToListAsync();
            var securityContextItems = await entitiesRepository.SecurityContextItems.Include(i => i.SecurityContext)
                .Where(i => (i.SecurityContext.SubscriptionId == subId || i.SecurityContext.SubscriptionId == SubscriptionSpecifier.Root.DbSubscriptionId)
                            && i.TypeCode == SecurityContextItemTypes.TrustedRoot.GetCode())
                .ToListAsync();

            // An id can appear in both lists; Distinct below fetches and decodes it once, e.g.
            // sub-CAs {A,B} and roots {B,C} give three fetches: A, B, C.
            var certIds = subCAs.Select(sca => sca.CertificateId)
                .Concat(securityContextItems.Select(tr => tr.CertificateId));
            var certs = new List<PKCertificate>();
            foreach (var certId in certIds.Distinct()) {
                byte[] encodedCert = await certificatesRepository.GetContentAsync(certId, true);
                certs.Add(PKCertificate.Decode(encodedCert));
            }

            return new MemoryCertificateStore(certs);
        }

        /// <summary>
        /// With useCertificateStore false, no subscription is needed and the store is never built.
        /// </summary>
        public async Task<PKCertificate> GetRequiredPKCertificateAsync(Guid certificateId, bool useCertificateStore = true) {
            byte[] encodedCertificate = await certificatesRepository.GetContentAsync(certificateId, false);
            return await DecodePKCertificateAsync(encodedCertificate, useCertificateStore);
        }

        public async Task<PKCertificate> GetRequiredPKCertificateBySha256Async(string thumbprintSha256) {
            byte[] encodedCertificate = await certificatesRepository.GetContentBySha256Async(thumbprintSha256);
            // The store is used only when a normal subscription is specified, so lookup by
            // thumbprint also works for requests without one.
            return await DecodePKCertificateAsync(encodedCertificate, requestContext.HasNormalSubscriptionSpecified());
        }

        public async Task<PKCertificate> DecodePKCertificateAsync(byte[] encodedCertificate, bool useCertificateStore = true) {
            if (useCertificateStore) {
                var store = await GetCertificateStoreAsync();
                return PKCertificate.Decode(encodedCertificate, store);
            } else {
                return PKCertificate.Decode(encodedCertificate);
            }
        }

        public async Task<PKCertificate> DecodePKCertificateExternalAsync(byte[] encodedCertificate, bool useCertificateStore = true) {
            try {
                return await DecodePKCertificateAsync(encodedCertificate, useCertificateStore);
            } catch (FormatException ex) {
                throw new ApiException(ErrorCodesV2.MalformedPkiData, "The given certificate could not be decoded", ex, null);
            }
        }
    }
}
