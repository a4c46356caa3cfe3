using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Builds trust arbitrators from security contexts or policies and picks timestamp tiers and
    /// standard trust anchors for them.
    /// </summary>
    public class TrustArbitratorProvider
    {
        private readonly KnownRootCAProvider knownRootCAProvider;
        private readonly EntitiesRepository entitiesRepository;
        private readonly CertificatesRepository certificatesRepository;
        private readonly TimestampManager timestampManager;
        private readonly PkiContext pkiContext;
        private readonly IOptions<AppGeneralConfig> appConfig;

        /// <summary>
        /// Caps issuer hops when walking a chain, so a cyclic or overly long chain ends with null
        /// instead of looping.
        /// </summary>
        private const int MaxChainWalkDepth = 25;

        public TrustArbitratorProvider(
            KnownRootCAProvider knownRootCAProvider,
            EntitiesRepository entitiesRepository,
            CertificatesRepository certificatesRepository,
            TimestampManager timestampManager,
            PkiContext pkiContext,
            IOptions<AppGeneralConfig> appConfig
        )
        {
            this.knownRootCAProvider = knownRootCAProvider;
            this.entitiesRepository = entitiesRepository;
            this.certificatesRepository = certificatesRepository;
            this.timestampManager = timestampManager;
            this.pkiContext = pkiContext;
            this.appConfig = appConfig;
        }

        // Note: This method may return an object derived from SubscriptionTrustArbitrator that does NOT inherit from
        // SecurityContextSubscriptionTrustArbitrator. Thus, do not assume SecurityContextSubscriptionTrustArbitrator 
        // will be returned  if you pass a security context ID that refers to a non-standard security context.
        public async Task<SubscriptionTrustArbitrator> CreateFromSecurityContextAsync(Guid contextId)
        {
            return await CreateFromSecurityContextAsync(await entitiesRepository.GetRequiredSecurityContextAsync(contextId, tracking: false));
        }

        // Note: This method may return an object derived from SubscriptionTrustArbitrator that does NOT inherit from
        // SecurityContextSubscriptionTrustArbitrator. Thus, do not assume SecurityContextSubscriptionTrustArbitrator 
        // will be returned  if you pass a security context ID that refers to a non-standard security context.
        public async Task<SubscriptionTrustArbitrator> CreateFromSecurityContextAsync(SecurityContext context)
        {
            var trustArbitrator = await resolveArbitratorFromSecurityContextAsync(context);
            var store = await pkiContext.GetCertificateStoreAsync();
            // The context travels with the arbitrator so GetTimestampTier can use its configured
            // tier.
            return new SubscriptionTrustArbitrator(trustArbitrator, store, context);
        }

        /// <summary>
        /// Standard contexts map straight to built-in arbitrators; custom ones combine trusted
        /// roots, trust service lists and additional standard arbitrators.
        /// </summary>
        private async Task<ITrustArbitrator> resolveArbitratorFromSecurityContextAsync(SecurityContext context)
        {
            if (context.IsStandard)
            {
                return GetStandardArbitrator(context.GetStandardArbitrator());
            }

            var items = await entitiesRepository.GetSecurityContextItemsAsync(context.Id);
            var trustedRootItems = items.Where(i => i.Type == SecurityContextItemTypes.TrustedRoot);
            var tslItems = items.Where(i => i.Type == SecurityContextItemTypes.TrustServiceList);

            var arbitrators = new List<ITrustArbitrator>();
            // All trusted roots share one TrustedRoots arbitrator, while each trust service list
            // gets its own arbitrator with its signer.
            if (trustedRootItems.Any())
            {
                var trustedRoots = new List<PKCertificate>();
                foreach (var item in trustedRootItems)
                {
                    var certData = await certificatesRepository.GetContentAsync(item.CertificateId);
                    trustedRoots.Add(PKCertificate.Decode(certData));
                }
                arbitrators.Add(new TrustedRoots(trustedRoots));
            }
            foreach (var tslItem in tslItems)
            {
                var certData = await certificatesRepository.GetContentAsync(tslItem.CertificateId);
                var tslSigner = PKCertificate.Decode(certData);
                arbitrators.Add(new TrustServiceList(tslItem.TslUri, tslSigner));
            }
            arbitrators.AddRange(getSingleStandardArbitrators(context.AdditionalStandardArbitrators));

            // A context with nothing in it is rejected; a single arbitrator is returned unwrapped,
            // and several are linked.
            if (arbitrators.Count == 0)
            {
                throw new ApiException(ErrorCodesV2.SecurityContextEmpty, $"The security context {context.Id} is empty and therefore cannot be used");
            }
            if (arbitrators.Count == 1)
            {
                return arbitrators.First();
            }
            return new LinkedTrustArbitrator(arbitrators.ToArray());
        }

        // Note: This method may return an object derived from SubscriptionTrustArbitrator that does NOT inherit from
        // SecurityContextSubscriptionTrustArbitrator. Thus, do not assume SecurityContextSubscriptionTrustArbitrator 
        // will be returned  if you pass a security context ID that refers to a non-standard security context.
        public async Task<SubscriptionTrustArbitrator> CreateFromPolicyAsync(SignaturePolicy policy)
        {
            if (policy?.TrustArbitrator == null)
            {
                throw new Exception("Policy does not have a trust arbitrator");
            }

            var store = await pkiContext.GetCertificateStoreAsync();
            // Built without a context, so GetTimestampTier cannot use a configured tier and falls
            // back to the checks on the arbitrator.
            return new SubscriptionTrustArbitrator(policy.TrustArbitrator, store);
        }

        // Note: We may receive a valid trustArbitrator, but with a null context,
        // meaning it is not contained in a security context. This is usually the
        // result of a signature policy defining the trust arbitrator.
        public Guid GetTimestampTier(SubscriptionTrustArbitrator trustArbitrator)
        {
            // Order of resolution: the context's explicit tier, then the identity of the
            // underlying arbitrator, then trust in known roots if that tier is enabled, then
            // Default if enabled and it has providers; otherwise it throws.
            var context = trustArbitrator?.Context;
            if (context != null && context.TimestampTierId != null)
            {
                // Security context has an explicit timestamp tier configured
                return context.TimestampTierId.Value;
            }

            // Security context doesn't have a timestamp tier configured, do
            // we have a standard security context, or some more finer-grained
            // root at least?
            if (trustArbitrator.UnderlyingArbitrator == TrustArbitrators.PkiBrazil)
            {
                return StandardTimestampTiers.PkiBrazil;
            }
            if (trustArbitrator.UnderlyingArbitrator == knownRootCAProvider.MelsanoTestTrustArbitator)
            {
                return StandardTimestampTiers.MelsanoTest;
            }
            // The out values are not needed; only whether the root is trusted matters.
            if (trustArbitrator.IsRootTrusted(knownRootCAProvider.MelsanoRootCAv3, null, out var notUsed1) &&
                    timestampManager.IsTierEnabled(StandardTimestampTiers.MelsanoTest))
            {
                return StandardTimestampTiers.MelsanoTest;
            }
            if (trustArbitrator.IsRootTrusted(knownRootCAProvider.PkiBrazilRootCAv5, null, out var notUsed2) &&
                    timestampManager.IsTierEnabled(StandardTimestampTiers.PkiBrazil))
            {
                return StandardTimestampTiers.PkiBrazil;
            }
            if (timestampManager.IsTierEnabled(StandardTimestampTiers.Default) && timestampManager.TierHasProviders(StandardTimestampTiers.Default))
            {
                return StandardTimestampTiers.Default;
            }

            if (context != null)
            {
                throw new ApiException(ErrorCodesV2.SecurityContextHasNoTimestampTier, $"The security context {context.Name} ({context.Id}) does not have a timestamp tier configured and thus cannot be used for policies requiring timestamps");
            }
            else
            {
                throw new Exception("Could not infer timestamp tier for given built-in trust arbitrator");
            }
        }

        /// <summary>
        /// Walks the signer certificate's chain to its self-signed root and returns the standard trust anchor that
        /// the root matches, or null when detection is disabled or no match was found. Does NOT mutate anything - callers
        /// decide what to do with the returned value.
        /// </summary>
        public StandardTrustAnchors? DetectStandardTrustAnchor(PKCertificate signerCertificate, DateTimeOffset? dateReference)
        {
            if (!appConfig.Value.DetectStandardTrustAnchors)
            {
                return null;
            }

            if (signerCertificate == null)
            {
                return null;
            }

            var root = signerCertificate;
            int hops = 0;
            // The walk stops at a self-signed certificate or where no issuer was found.
            while (!root.IsSelfSigned && root.IssuerFound)
            {
                if (++hops > MaxChainWalkDepth)
                {
                    return null;
                }
                root = root.Issuer;
            }

            // A chain that ends at an issuer that was not found has no root to match, so nothing
            // is detected.
            if (!root.IsSelfSigned)
            {
                return null;
            }

            // Order matters because the first match wins: PKI Brazil is probed before GovBR and
            // e-Notariado.
            return ProbeStandardTrustAnchor(root, dateReference, new List<(ITrustArbitrator Arbitrator, StandardTrustAnchors Anchor)>
            {
                (TrustArbitrators.PkiBrazil,            StandardTrustAnchors.PkiBrazil),
                (TrustArbitrators.GovBR,                StandardTrustAnchors.GovBR),
                (knownRootCAProvider.FendaVanTrustArbitrator, StandardTrustAnchors.FendaVan),
            });
        }

        /// <summary>
        /// Returns the anchor of the first candidate from <paramref name="candidates"/> whose arbitrator trusts
        /// <paramref name="root"/>, in the order the candidates are supplied; returns null if no match.
        /// </summary>
        public static StandardTrustAnchors? ProbeStandardTrustAnchor(PKCertificate root, DateTimeOffset? dateReference, IReadOnlyList<(ITrustArbitrator Arbitrator, StandardTrustAnchors Anchor)> candidates)
        {
            // Returns on the first arbitrator that trusts the root, so the order of candidates
            // sets the priority.
            foreach (var (arbitrator, anchor) in candidates)
            {
                if (arbitrator.IsRootTrusted(root, dateReference, out var _))
                {
                    return anchor;
                }
            }

            return null;
        }

        /// <summary>
        /// One flag yields that arbitrator alone; any other count, including zero, is wrapped in a
        /// LinkedTrustArbitrator.
        /// </summary>
        public ITrustArbitrator GetStandardArbitrator(StandardTrustedArbitrators arbitrators)
        {
            var list = getSingleStandardArbitrators(arbitrators).ToList();
            if (list.Count == 1)
            {
                return list[0];
            }
            return new LinkedTrustArbitrator(list.ToArray());
        }

        private IEnumerable<ITrustArbitrator> getSingleStandardArbitrators(StandardTrustedArbitrators arbitrators)
        {
            // None is excluded because HasFlag with a zero value is always true.
            return Enum.GetValues(typeof(StandardTrustedArbitrators)).Cast<StandardTrustedArbitrators>()
                .Where(a => a != StandardTrustedArbitrators.None && arbitrators.HasFlag(a))
                .Select(getSingleStandardArbitrator);
        }

        private ITrustArbitrator getSingleStandardArbitrator(StandardTrustedArbitrators arbitrator)
        {
            return arbitrator switch
            {
                StandardTrustedArbitrators.PkiBrazil => TrustArbitrators.PkiBrazil,
                StandardTrustedArbitrators.PkiItaly => TrustArbitrators.PkiItaly,
                StandardTrustedArbitrators.WindowsServer => TrustArbitrators.Windows,
                StandardTrustedArbitrators.MelsanoTest => knownRootCAProvider.MelsanoTestTrustArbitator,
                StandardTrustedArbitrators.GovBR => TrustArbitrators.GovBR,
                // Compound: covers both the Govbr AC root and any ICP-Brasil root that serves as GovBR's issuer.
                StandardTrustedArbitrators.PkiBrazilAndGovBR => new LinkedTrustArbitrator(TrustArbitrators.PkiBrazil, TrustArbitrators.GovBR),
                StandardTrustedArbitrators.FendaVan => knownRootCAProvider.FendaVanTrustArbitrator,
                _ => throw new NotSupportedException($"Unsupported standard security context: {arbitrator}"),
            };
        }
    }
}
