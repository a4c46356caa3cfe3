/*
 * Issues and registers certificate authorities: it signs intermediate CA certificates under an
 * existing CA, self-signs root CA certificates, creates CA records from existing or supplied
 * certificates, and lists CAs and CA certificates. Both issuing paths fill a
 * RemotePKCertificateGenerator with defaults, let the named CA template options override them,
 * produce the to-be-signed bytes, and hash them locally. The signing key's key store signs only
 * that digest, and the certificate is then assembled from the data and the signature. Intermediate
 * issuance stores a Certificate entity and an event itself, while the root and create paths hand
 * off to createCAAsync. The list queries narrow to the request's normal subscription when one is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CACertificates;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Services.Documents;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using RT.Comb;
using static Melsano.Amplia.Site.Classes.CryptoUtil;
using PKCertificate = Melsano.Pki.PKCertificate;

namespace Melsano.Amplia.Site.Business
{
    public partial class BusinessService : EngineBusinessService<
        Melsano.Amplia.Site.Entities.EntitiesRepository,
        Melsano.Amplia.Site.Entities.AppDbContext,
        Melsano.Amplia.Site.Services.RoleAuthorizationService,
        Melsano.Amplia.Site.Services.SubscriptionMapper,
        Melsano.Amplia.Site.Services.SubscriptionCache,
        Melsano.Amplia.Site.Services.MailFormatter,
        Melsano.Amplia.Site.Services.ModelConverter,
        Melsano.Amplia.Site.ParentIntegration.ParentIntegrationHelper,
        Melsano.Amplia.Site.Entities.Subscription,
        Melsano.Amplia.Site.Entities.Agent,
        Melsano.Amplia.Site.Entities.User,
        Melsano.Amplia.Site.Entities.Application,
        Melsano.Amplia.Site.Entities.SubscriptionAccess,
        Melsano.Amplia.Site.Entities.ApplicationKey,
        Melsano.Amplia.Api.Subscriptions.SubscriptionData,
        Melsano.Amplia.Api.Subscriptions.SubscriptionModel,
        Melsano.Amplia.Api.Users.UserData,
        Melsano.Amplia.Api.Users.UserModel,
        Melsano.Amplia.Api.Authorization.AuthorizationData,
        Melsano.Amplia.Api.Authorization.RootAuthorizationData,
        Melsano.Amplia.Api.Authorization.SubscriptionAccessModel,
        Melsano.Amplia.Api.Authorization.SubscriptionAccessDetailedModel,
        Melsano.Amplia.Api.EventTypes,
        Melsano.Amplia.Api.EntityTypes,
        Melsano.Amplia.Api.ErrorCodes,
        Melsano.Amplia.Api.Roles,
        Melsano.Amplia.Api.RootRoles,
        Melsano.Amplia.Api.Permissions,
        Melsano.Amplia.Site.Classes.BlobStorageFolders>
    {
        private readonly KeyService keyService;
        private readonly ICAServiceFactory caServiceFactory;
        private readonly IOptions<AmpliaConfig> ampliaConfig;
        // Named options keyed by the CACertificateTypes member name; they are read on every
        // issuance, so the current configuration applies without a restart.
        private readonly IOptionsMonitor<CACertificateTemplateOptions> caCertTemplateOptionsMonitor;
        private readonly IKeyStoreProvider keyStoreProvider;
        private readonly ICertificateFormatterProvider certificateFormatterProvider;
        private readonly ICertificateStore certificateStore;
        private readonly ICACertificateStore caCertificateStore;
        private readonly IKeyCsrStore keyCsrStore;
        private readonly ISmsFormatter smsFormatter;
        private readonly IStringLocalizer<BusinessService> stringLocalizer;
        private readonly DocumentGeneratorProvider documentGeneratorProvider;
        private readonly ExtensionProvider extensionProvider;
        // Creates the ids of new Certificate entities.
        private readonly ICombProvider combProvider;
        private readonly WebhookService webhookService;
        // Source of "now" for default validity starts, the default root validity end, and the
        // validity and revocation filters.
        private readonly ITimeProvider timeProvider;
        private readonly IJobScheduler jobScheduler;
        private readonly NotificationService notificationService;

        // Signs an intermediate CA certificate with the issuer CA's key, for either the key's
        // stored CSR or the given CSR. It returns the saved entity together with the parsed
        // certificate, so callers need not reload the content.
        public async Task<(Certificate Certificate, PKCertificate PKCertificate)> IssueCACertificateAsync(
            CA issuer,
            SigningKey key,
            string csr,
            CACertificateSpec certificateSpec
        )
        {
            // A null key is allowed only with a non-empty CSR; when both are given, the key's
            // stored CSR replaces the passed one below.
            if (key == null && string.IsNullOrEmpty(csr))
                throw new InvalidOperationException("Either the key or the CSR must be filled");

            // A final CA may only issue end-user certificates, so this path rejects it before any
            // lookups.
            if (issuer.IsFinal)
            {
                throw new ApiException(
                    ErrorCodes.CAIsFinalCannotIssueCACertificates,
                    $"Cannot issue CA certificates with CA {issuer.Id} ({issuer.Name}) because it is marked as a final CA (can only issue end-user certificates)"
                );
            }

            checkCAIsActive(issuer);


            // The key takes precedence over the csr argument.
            if (key != null)
                csr = await keyCsrStore.GetAsync(key);

            // The issuer key's subscription decides which hosts are written into the AIA, CRL and
            // OCSP extensions.
            var subscription = await SubscriptionCache.GetAsync(issuer.Key.SubscriptionId);

            var accessDomains = getAccessDomains(subscription);
            var ocspDomains = getOcspDomains(subscription);
            var issuerCert = await caCertificateStore.GetPKCertificateAsync(issuer);
            // Derived from the issuer's certificate and the CA's configured digest, so the
            // algorithm matches the key that will actually sign.
            var signatureAlg = GetSignatureAlgorithm(issuerCert, issuer.DigestAlgorithm);

            var name = Util.GenerateName(certificateSpec.Subject, certificateSpec.SubjectName);

            // When the spec has no ValidityEnd, the lifted comparison with null is false, so
            // nothing is thrown and the end defaults to the issuer's expiry below.
            if (issuerCert.ValidityEnd < certificateSpec.ValidityEnd)
            {
                throw new ApiException(
                    ErrorCodes.InvalidExpirationFromIssuer,
                    $"Cannot issue CA certificate expiring after its issuer (expiration specified: {certificateSpec.ValidityEnd}, issuer expiration: {issuerCert.ValidityEnd})"
                );
            }


            // Defaults come first and the template config may override them next. Start falls back
            // to now and end falls back to the issuer's expiry.
            var certGen = new Pki.Issuer.RemotePKCertificateGenerator()
            {
                CertificateLevel = Pki.Issuer.CertificateChainLevels.IntermediateCA,
                Issuer = issuerCert,
                SubjectName = name,
                Csr = csr,
                IsFinalCA = certificateSpec.Final,
                ValidityStart = certificateSpec.ValidityStart ?? timeProvider.Now,
                ValidityEnd = certificateSpec.ValidityEnd ?? issuerCert.ValidityEnd,
                IncludeSubjectKeyId = true,
                IncludeAuthorityKeyId = true,
                KeyUsage = CryptoUtil.CACertificateDefaults.KeyUsage,
                SignatureAlgorithm = signatureAlg
            };

            // Must run after the initializer so that configured policies, key id flags and usages
            // win over the defaults.
            applyCACertificateTemplateConfig(certGen, CACertificateTypes.IntermediateCA, out var shouldSetSerialNumber);

            int? serialNumber;
            if (shouldSetSerialNumber)
            {
                // Sequential numbering per issuer: the highest stored Number plus one, or the CA's
                // InitialCertificateNumber for its first numbered certificate. For example,
                // existing Numbers 5 and 7 give 8. Certificates with a null Number (random
                // serials) are ignored.
                var lastCerticate = await EntitiesRepository.Certificates
                    .Where(c => c.CAId == issuer.Id && c.Number != null)
                    .OrderByDescending(c => c.Number)
                    .FirstOrDefaultAsync();

                serialNumber = lastCerticate != null ? lastCerticate.Number.Value + 1 : issuer.InitialCertificateNumber;
                certGen.SerialNumber = new BigInteger(serialNumber.Value);
            }
            else
                serialNumber = null;

            // Each access domain adds one CA-issuers URI under /certs/ and one CRL distribution
            // point under /crls/, both over plain http. A subscription with no domains gets
            // neither extension.
            foreach (var accessDomain in accessDomains)
            {
                certGen.AddIssuerCertificateUri(new($"http://{accessDomain}/certs/{issuer.CACertFileName}"));
                certGen.AddCrlDistributionPoint(new($"http://{accessDomain}/crls/{issuer.RepositoryName}.crl"));
            }

            // Each OCSP domain adds one OCSP responder URI named after the CA's repository.
            foreach (var ocspDomain in ocspDomains)
                certGen.AddIssuerOcspUri(new($"http://{ocspDomain}/ocsp/{issuer.RepositoryName}"));

            byte[] toSignData;
            try
            {
                // This is where the CSR is parsed. A bad CSR becomes an ApiException with the
                // InvalidCsr code, and the PKI exception is kept as inner.
                toSignData = certGen.GenerateToSignData();
            }
            catch (Pki.InvalidCsrException e)
            {
                throw new ApiException(ErrorCodes.InvalidCsr, "This CA certificate could not be issued because its CSR is not valid.", innerException: e);
            }

            // Uses the issuer CA's key and its partition's key store, not the subject key. Only
            // the locally computed digest is sent for signing.
            var keyStore = keyStoreProvider.GetKeyStore(issuer.Key.Partition.KeyStore);
            var keyStoreParams = issuer.Key.GetKeyStoreParameters();
            var signature = await keyStore.SignHashAsync(keyStoreParams, signatureAlg.DigestAlgorithm.ComputeHash(toSignData), signatureAlg.DigestAlgorithm.HashAlgorithmName);

            // The issuer certificate is passed so the result chains to it; the root path passes
            // null instead.
            var caCert = Pki.Issuer.RemotePKCertificateGenerator.GenerateCertificate(signatureAlg, toSignData, signature, issuerCert);
            var certContent = caCert.EncodedValue;

            // SerialNumber holds the decimal form of the serial actually encoded, random or
            // sequential. Number is set only for sequential serials, so the next issuance can
            // continue from it.
            var certEntity = new Certificate()
            {
                Id = combProvider.Create(),
                Key = key,
                CA = issuer,
                SubjectName = caCert.SubjectDisplayName,
                SerialNumber = caCert.SerialNumber.ToString(),
                DateIssued = caCert.ValidityStart,
                DateExpires = caCert.ValidityEnd,
                IsCA = true,
                IsFinalCA = certificateSpec.Final,
                Number = serialNumber,
                Kind = CertificateKinds.SelfManaged
            };
            // The content is stored first, and the returned content info is placed on the entity
            // before it is added, so the same save persists it.
            certEntity.SetContentInfo(await certificateStore.PutAsync(certEntity, certContent));

            // The entity and its CertificateIssued event go in a single SaveChangesAsync.
            EntitiesRepository.AddEntity(certEntity);
            addEvent(EventTypes.CertificateIssued, certEntity);
            await EntitiesRepository.SaveChangesAsync();

            return (certEntity, caCert);
        }

        // Returns every certificate flagged IsCA, with its issuing CA, that CA's key and any
        // associated CA loaded, and maps each one to a summary. Without a request subscription,
        // nothing is filtered out.
        public async Task<List<CACertificateSummary>> GetCACertificatesAsync()
        {
            var certsQuery = EntitiesRepository.Certificates.Include(c => c.CA)
                .ThenInclude(ca => ca.Key)
                .Include(c => c.AssociatedCA)
                .Where(c => c.IsCA);

            if (RequestSubscription != null)
            {
                EnsureNormalSubscriptionSpecified();
                // Filters by the subscription of the issuing CA's key, not the certificate's own
                // key.
                certsQuery = certsQuery.Where(i => i.CA.Key.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
            }

            var certs = await certsQuery.ToListAsync();
            return certs.ConvertAll(c => ModelConverter.ToSummaryCA(c, c.AssociatedCA));
        }


        // Each template setting overrides the generator only when present. Null leaves the
        // defaults, and empty usage lists also leave them because of the Any checks. Policies are
        // added rather than replaced.
        private void applyCACertificateTemplateConfig(
            Pki.Issuer.BasePKCertificateGenerator certGen,
            CACertificateTypes type,
            out bool shouldSetSerialNumber
        )
        {
            // Options are looked up by the enum member's name, such as IntermediateCA or RootCA.
            var config = caCertTemplateOptionsMonitor.Get(type.ToString());

            if (config.Policies != null)
                certGen.AddCertificatePolicies(config.Policies);

            if (config.IncludeSubjectKeyId != null)
                certGen.IncludeSubjectKeyId = config.IncludeSubjectKeyId.Value;

            if (config.IncludeAuthorityKeyId != null)
                certGen.IncludeAuthorityKeyId = config.IncludeAuthorityKeyId.Value;

            if (config.KeyUsages?.Any() == true)
                certGen.KeyUsage = config.KeyUsages.ToPki();

            if (config.ExtendedKeyUsages?.Any() == true)
                certGen.ExtendedKeyUsage = config.ExtendedKeyUsages.ToPki();

            // Sequential numbering is used exactly when the template does not ask for random
            // serials.
            shouldSetSerialNumber = !config.RandomSerialNumber;
        }

        // Lists CAs with their keys, scoped like the certificate list to the request's normal
        // subscription when one is set.
        public async Task<List<CA>> GetCAsAsync()
        {
            IQueryable<CA> cas = EntitiesRepository.CAs.Include(c => c.Key);
            if (RequestSubscription != null)
            {
                EnsureNormalSubscriptionSpecified();
                cas = cas.Where(i => i.Key.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
            }

            return await cas.ToListAsync();
        }

        public async Task<CA> GetCAAsync(Guid id)
        {
            // Turns a missing CA into a CANotFound ApiException instead of returning null.
            var certAuthority = await EntitiesRepository.GetCAAsync(id);
            if (certAuthority == null)
                throw new ApiException(ErrorCodes.CANotFound, $"CA not found: {id}");

            return certAuthority;
        }

        // Returns null when no CA uses the key, and the first match if several do.
        public async Task<CA> GetCAAssociatedToKeyAsync(SigningKey key)
        {
            var certAuthority = await EntitiesRepository.CAs
                .Include(c => c.Key)
                .Where(c => c.KeyId == key.Id)
                .FirstOrDefaultAsync();

            return certAuthority;
        }

        // Returns null when no CA is linked to the certificate.
        public async Task<CA> GetCAAssociatedToCertificateAsync(Certificate caCertificate)
        {
            var certAuthority = await EntitiesRepository.CAs
                .Include(c => c.Key)
                .Where(c => c.CertificateId == caCertificate.Id)
                .FirstOrDefaultAsync();

            return certAuthority;
        }


        // The certificate comes from the first source given: the entity, then raw content, then
        // the key's single valid CA certificate. The final flag of the resulting CA follows the
        // entity when one is found.
        public async Task<CA> CreateCAAsync(string name, SigningKey key, Certificate certEntity, byte[] certContent, CertificateKinds kind)
        {
            await checkCACreateParametersAsync(name, key);

            PKCertificate pkCert;

            if (certEntity != null)
                pkCert = await certificateStore.GetPKCertificateAsync(certEntity);
            else if (certContent != null)
            {
                // External content is decoded and matched by digest against a stored non-revoked
                // CA certificate. When none matches, certEntity stays null.
                pkCert = Util.DecodeExternalCertificate(certContent);

                var contentDigest = Util.ComputeContentDigest(pkCert.EncodedValue);
                certEntity = await EntitiesRepository.Certificates.Where(c => c.IsCA && c.ContentDigest == contentDigest)
                    .WhereIsNotRevoked(timeProvider.Now)
                    .FirstOrDefaultAsync();
            }
            else
            {
                // Needs exactly one currently valid CA certificate on the key. Zero or several
                // both raise KeyWithoutCACertificates, each with a message naming the field to
                // supply.
                var certificates = await EntitiesRepository.GetCertificatesOfKeyAsync(key);
                var validCertificates = certificates.FindAll(c => c.IsCA && c.IsCurrentlyValid(timeProvider));

                if (!validCertificates.Any())
                {
                    throw new ApiException(
                        ErrorCodes.KeyWithoutCACertificates,
                        $"The key {key.Id} ({key.Name}) does not have any valid CA certificates associated with it. " +
                        $"If this is an externally issued certificate, provide it on the field `certificateContent`"
                    );
                }

                if (validCertificates.Count > 1)
                {
                    throw new ApiException(
                        ErrorCodes.KeyWithoutCACertificates,
                        $"The key {key.Id} ({key.Name}) has more than one valid CA certificate associated with it, " +
                        $"specify the certificate to be used on the field `certificateId`"
                    );
                }

                certEntity = validCertificates.First();
                pkCert = await certificateStore.GetPKCertificateAsync(certEntity);
            }

            // Without a matching entity, such as external content that is not stored, the CA is
            // created as non-final.
            return await createCAAsync(name, key, pkCert, certEntity?.IsFinalCA ?? false, certEntity, kind);
        }

        // Self-signs a root CA certificate with the key itself. The key's stored CSR supplies the
        // subject public key and decides the signature algorithm.
        public async Task<CA> IssueRootCAAsync(
            string name,
            SigningKey key,
            CACertificateSpec certificateSpec,
            CertificateKinds kind,
            Pki.DigestAlgorithm digestAlgorithm
        )
        {
            await checkCACreateParametersAsync(name, key);

            var csr = await keyCsrStore.GetCsrAsync(key);
            var signatureAlg = GetSignatureAlgorithm(csr.SubjectPublicKey, digestAlgorithm);

            var subjectName = Util.GenerateName(certificateSpec.Subject, certificateSpec.SubjectName);

            // Start defaults to now, and end defaults to now plus the default root validity, so an
            // explicit start alone can still end up after the default end.
            var certGen = new Pki.Issuer.RemotePKCertificateGenerator()
            {
                Csr = csr.GetPemEncoded(),
                CertificateLevel = Pki.Issuer.CertificateChainLevels.RootCA,
                SubjectName = subjectName,
                IsFinalCA = certificateSpec.Final,
                ValidityStart = certificateSpec.ValidityStart ?? timeProvider.Now,
                ValidityEnd = certificateSpec.ValidityEnd ?? timeProvider.Now + Constants.DefaultRootCAValidity,
                IncludeSubjectKeyId = true,
                IncludeAuthorityKeyId = true,
                KeyUsage = CryptoUtil.CACertificateDefaults.KeyUsage,
                SignatureAlgorithm = signatureAlg
            };

            // Rejects an end earlier than the start, whether the values came from the spec or from
            // the defaults.
            if (certGen.ValidityEnd < certGen.ValidityStart)
            {
                throw new ApiException(
                    ErrorCodes.InvalidCertificateExpirationDuration,
                    "The validity end must be a date after the validity start"
                );
            }

            applyCACertificateTemplateConfig(certGen, CACertificateTypes.RootCA, out var shouldSetSerialNumber);

            // Sequential root serials are always 1; otherwise the generator chooses a random
            // serial.
            if (shouldSetSerialNumber)
                certGen.SerialNumber = BigInteger.One;

            // No InvalidCsrException handling here, so any such exception leaves this method
            // unchanged.
            var toSignData = certGen.GenerateToSignData();

            var keyStore = keyStoreProvider.GetKeyStore(key.Partition.KeyStore);
            var keyStoreParams = key.GetKeyStoreParameters();
            var signature = await keyStore.SignHashAsync(keyStoreParams, signatureAlg.DigestAlgorithm.ComputeHash(toSignData), signatureAlg.DigestAlgorithm.HashAlgorithmName);

            // A null issuer makes the certificate self-signed.
            var rootCert = Pki.Issuer.RemotePKCertificateGenerator.GenerateCertificate(signatureAlg, toSignData, signature, null);
            var certContent = rootCert.EncodedValue;

            // No Certificate entity is created in this method; createCAAsync receives the parsed
            // certificate and a null entity.
            var ret = await createCAAsync(name, key, rootCert, certificateSpec.Final, null, kind);

            return ret;
        }
    }
}
