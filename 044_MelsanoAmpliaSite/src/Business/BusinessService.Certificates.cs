/*
 * Issues X.509 public-key certificates and attribute certificates for orders, and reads, revokes
 * and lists stored certificates. issuePKCertificate checks the CSR through validateKey and fits
 * the validity window to the issuing CA certificate. It then adds authority-information-access and
 * CRL entries built from the configured domains and lets an ICertificateFormatter fill in the
 * subject-specific content. The read paths load certificate rows, narrowed to the request's
 * subscription when one is present, and rebuild models by decoding the stored certificate blob.
 * StartAgreementSignatureAsync uses the same CSR check, then writes an agreement document to blob
 * storage while hashing it, and returns the hash to be signed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Services.Documents;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Issuer;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Business
{
    public partial class BusinessService : EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService,
        SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper,
        Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
        SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData,
        SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, ErrorCodes, Roles,
        RootRoles, Permissions, BlobStorageFolders>
    {
        #region issueCertificate

        /// <summary>
        /// Builds and signs a public-key certificate with the given CA key. It returns the
        /// certificate together with its IsCA flag, read from the certificate, and IsFinalCA, read
        /// from the generator after formatting.
        /// </summary>
        private (PKCertificate certificate, bool IsCA, bool IsFinalCA) issuePKCertificate(Order order,
            string csr,
            KeyMedia? keyMedia,
            CA ca,
            ICertificateFormatter certFormatter,
            PKCertificateWithKey caCertWithKey,
            List<string> accessDomains,
            List<string> ocspDomains)
        {
            var template = order.GetPKTemplate();
            // Throws ApiException for an undecodable CSR, a key below the template minimum, or key
            // media the template does not allow. The decoded Csr it returns is not used here,
            // because the generator takes the raw CSR string.
            validateKey(order, csr, keyMedia);

            // The signature algorithm follows the issuer certificate's key, with the order's
            // digest algorithm taking precedence over the CA's default.
            var certGen = new PKCertificateGenerator
            {
                CertificateLevel = CertificateChainLevels.Any,
                Csr = csr,
                Issuer = caCertWithKey,
                SignatureAlgorithm =
                    Melsano.Amplia.Site.Classes.CryptoUtil.GetSignatureAlgorithm(caCertWithKey.Certificate, order.DigestAlgorithm ?? ca.DigestAlgorithm),
                IncludeAuthorityKeyId = true
            };

            // Without an explicit start, the first candidate not earlier than the issuer's start
            // wins. With an offset of -5 minutes, now 10:00 and issuer start 09:58, 09:55 is
            // skipped and 10:00 is used. The issuer start always passes the filter, so First
            // cannot run out of candidates.
            DateTimeOffset validityStart;
            // An explicit start is kept if it is not before the issuer's start. Otherwise it is
            // moved up to the issuer's start when AutoAdjustCertificateValidity is on, or rejected
            // when it is off.
            if (order.ValidityStart != null)
            {
                if (order.ValidityStart >= caCertWithKey.Certificate.ValidityStart)
                {
                    validityStart = order.ValidityStart.Value;
                }
                else if (ampliaConfig.Value.AutoAdjustCertificateValidity)
                {
                    validityStart = caCertWithKey.Certificate.ValidityStart;
                }
                else
                {
                    throw new ApiException(ErrorCodes.ValidityStartAnteriorToIssuerCert, "Cannot issue certificate with a start date prior to the CA certificate validity period");
                }
            }
            else
                validityStart = new[] {
                    timeProvider.Now + ampliaConfig.Value.CertificateValidityStartOffset,
                    timeProvider.Now,
                    caCertWithKey.Certificate.ValidityStart
                }.Where(s => s >= caCertWithKey.Certificate.ValidityStart).First();

            // With no explicit end, the end is the start plus the template validity, for example
            // 10:00 plus 365 days. An end past the issuer's end is clamped to it or rejected,
            // following the same setting.
            DateTimeOffset validityEnd = order.ValidityEnd ?? validityStart + template!.Validity!.Value;
            if (validityEnd > caCertWithKey.Certificate.ValidityEnd)
            {
                if (ampliaConfig.Value.AutoAdjustCertificateValidity)
                {
                    validityEnd = caCertWithKey.Certificate.ValidityEnd;
                }
                else
                {
                    throw new ApiException(ErrorCodes.ValidityEndPosteriorToIssuerCert, "Cannot issue certificate with a end date post to the CA certificate validity period");
                }
            }
            certGen.ValidityStart = validityStart;
            certGen.ValidityEnd = validityEnd;

            // Parsed as a decimal integer, so a non-numeric value makes BigInteger.Parse throw
            // FormatException.
            if (!string.IsNullOrEmpty(order.SerialNumber))
            {
                certGen.SerialNumber = BigInteger.Parse(order.SerialNumber);
            }
            // The configured encoding decides the order and count of caIssuers and OCSP entries in
            // the authority information access extension.
            switch (ampliaConfig.Value.AiaEncoding)
            {
                case AiaEncodings.AlternatingStartingWithCAIssuers:
                    // The loop runs to the length of the longer list and interleaves the two. With
                    // access [a, b] and OCSP [x], the entries are a, x, b.
                    for (var i = 0; i < accessDomains.Count || i < ocspDomains.Count; i++)
                    {
                        if (i < accessDomains.Count)
                        {
                            addCAIssuers(certGen, ca, accessDomains[i]);
                        }

                        if (i < ocspDomains.Count)
                        {
                            addOcsp(certGen, ca, ocspDomains[i]);
                        }
                    }

                    break;
                case AiaEncodings.AlternatingStartingWithOcsp:
                    // Same interleave, OCSP first: with access [a, b] and OCSP [x], the entries
                    // are x, a, b.
                    for (var i = 0; i < accessDomains.Count || i < ocspDomains.Count; i++)
                    {
                        if (i < ocspDomains.Count)
                        {
                            addOcsp(certGen, ca, ocspDomains[i]);
                        }

                        if (i < accessDomains.Count)
                        {
                            addCAIssuers(certGen, ca, accessDomains[i]);
                        }
                    }

                    break;
                case AiaEncodings.CAIssuersThenOcsp:
                    accessDomains.ForEach(domain => { addCAIssuers(certGen, ca, domain); });
                    ocspDomains.ForEach(domain => { addOcsp(certGen, ca, domain); });
                    break;
                case AiaEncodings.OcspThenCAIssuers:
                    ocspDomains.ForEach(domain => { addOcsp(certGen, ca, domain); });
                    accessDomains.ForEach(domain => { addCAIssuers(certGen, ca, domain); });
                    break;
                // OCSP domains are ignored in this mode.
                case AiaEncodings.CAIssuersOnly:
                    accessDomains.ForEach(domain => { addCAIssuers(certGen, ca, domain); });
                    break;
                // The single-entry modes use only the first domain of each list. An empty access
                // list makes First throw InvalidOperationException, while an empty OCSP list
                // raises the explicit message.
                case AiaEncodings.SingleCAIssuersThenSingleOcsp:
                    addCAIssuers(certGen, ca, accessDomains.First());
                    addOcsp(certGen, ca,
                        ocspDomains.FirstOrDefault() ?? throw new Exception("Cannot honor SingleCAIssuersThenSingleOcsp AIA encoding since no OCSP domains are configured"));
                    break;
                case AiaEncodings.SingleOcspThenSingleCAIssuers:
                    addOcsp(certGen, ca, ocspDomains.FirstOrDefault() ?? throw new Exception("Cannot honor SingleOcspThenSingleCAIssuers AIA encoding since no OCSP domains are configured"));
                    addCAIssuers(certGen, ca, accessDomains.First());
                    break;
                case AiaEncodings.SingleCAIssuers:
                    addCAIssuers(certGen, ca, accessDomains.First());
                    break;
                // Any encoding value not listed above fails here, before any extension is
                // completed.
                default:
                    throw new NotImplementedException();
            }
            // One CRL distribution point is added per access domain whatever the AIA encoding,
            // each pointing at the CA's repository name over plain HTTP.
            accessDomains.ForEach(domain =>
                certGen.AddCrlDistributionPoint(new Uri($"http://{domain}/crls/{ca.RepositoryName}.crl"))
            );
            // End-user key usage defaults are set before the formatter runs.
            certGen.KeyUsage = CryptoUtil.EndUserCertificateDefaults.KeyUsage;
            certGen.ExtendedKeyUsage = CryptoUtil.EndUserCertificateDefaults.ExtendedKeyUsage;
            KeyMedia? suggestedKeyMedia = null;
            // When the caller gave no key media and the template allows exactly one, that one is
            // passed to the formatter as a suggestion. The key check in validateKey is not
            // affected.
            if ((keyMedia == null) && (template != null) && (template.KeyMediaConstraints != null))
            {
                var constraints = ModelConverter.ToModel(template.KeyMediaConstraints.Value);
                if (constraints.Count() == 1)
                {
                    suggestedKeyMedia = constraints.First();
                }
            }

            // The order's policies replace the template's whenever the order has any; the
            // template's apply only when the order has none.
            var orderPolicies = order.AllPolicies.Any() ? order.AllPolicies : template?.AllPolicies;
            if (orderPolicies != null)
            {
                certGen.AddCertificatePolicies(orderPolicies);
            }
            // The formatter runs after all extensions are set and receives both the order and the
            // template parameters.
            certFormatter.FormatPKCertificate(certGen, order.GetParameters(), template?.GetParameters(), keyMedia ?? suggestedKeyMedia);

            var certificate = certGen.GenerateCertificate();
            return (certificate, certificate.IsCA, certGen.IsFinalCA);
        }

        private void addCAIssuers(BasePKCertificateGenerator certGen, CA ca, string domain)
        {
            certGen.AddIssuerCertificateUri(new Uri("http://" + domain + "/certs/" + ca.CACertFileName));
        }

        private void addOcsp(BasePKCertificateGenerator certGen, CA ca, string domain)
        {
            certGen.AddIssuerOcspUri(new Uri("http://" + domain + "/ocsp/" + ca.RepositoryName));
        }

        /// <summary>
        /// Decodes the CSR and enforces the template's key rules, returning the decoded request for
        /// callers that need its public key. Without a template only decoding is checked, and a
        /// null keyMedia skips the media check.
        /// </summary>
        private Csr validateKey(Order order, string csr, KeyMedia? keyMedia)
        {
            var template = order.GetPKTemplate();

            Csr csrObj;
            try
            {
                csrObj = Csr.Decode(csr);
            }
            catch (Exception e)
            {
                // Any decode failure becomes an InvalidCsr ApiException, and the original
                // exception is kept as the inner exception.
                throw new ApiException(ErrorCodes.InvalidCsr, "Invalid CSR", null, e);
            }

            if (template != null)
            {
                // For example, a minimum of 2048 rejects a 1024-bit key; a null minimum imposes no
                // size limit.
                if (template.MinimumKeySize != null && csrObj.SubjectPublicKey.KeySize < template.MinimumKeySize)
                {
                    throw new ApiException(ErrorCodes.KeySizeDoesNotMatchMinRequirements, $"The minimum key size for this template is {template.MinimumKeySize} bits");
                }
            }
            if (keyMedia != null && template != null)
            {
                if (template.KeyMediaConstraints != null)
                {
                    if (!ModelConverter.ToModel(template.KeyMediaConstraints.Value).Contains(keyMedia.Value))
                    {
                        throw new ApiException(ErrorCodes.InvalidKeyMediaForTemplate, $"The key media {keyMedia.Value} is not allowed on this template -- the allowed key media are {template.KeyMediaConstraints.Value}");
                    }
                }
            }

            return csrObj;
        }

        #endregion

        #region issueAttributeCertificate

        /// <summary>
        /// Builds an attribute certificate signed by the CA. Unlike the public-key path, it always
        /// uses the CA's digest algorithm, starts at the current time with no offset, and does not
        /// fit its validity to the issuer's.
        /// </summary>
        private AttributeCertificate issueAttributeCertificate(Order order, CA ca, ICertificateFormatter certFormatter,
            PKCertificateWithKey caCertWithKey, List<string> accessDomains, List<string> ocspDomains)
        {
            var crlEnabled = ampliaConfig.Value.AttributeCertificateRevocationEnabled;
            // Only the first access domain is used, both for the issuer URI and for the CRL point.
            // The ocspDomains list is not read.
            string? domain = accessDomains.FirstOrDefault();
            var certGen = new AttributeCertificateGenerator();
            certGen.SetIssuer(caCertWithKey);
            certGen.SetSignatureAlgorithm(Melsano.Amplia.Site.Classes.CryptoUtil.GetSignatureAlgorithm(caCertWithKey.Certificate, ca.DigestAlgorithm));
            if (string.IsNullOrEmpty(order.SerialNumber))
            {
                certGen.GenerateUniqueSerialNumber();
            }
            else
            {
                certGen.SetSerialNumber(BigInteger.Parse(order.SerialNumber));
            }

            DateTimeOffset notBefore = timeProvider.Now;
            // The end is the order's explicit end, or otherwise now plus the template validity.
            DateTimeOffset notAfter = (order.ValidityEnd != null) ? order.ValidityEnd.Value : notBefore + order.Template!.Validity!.Value;
            certGen.SetValidity(notBefore, notAfter);
            certGen.SetCAIssuersUri(new Uri("http://" + domain + "/certs/" + ca.CACertFileName));
            // The certificate carries either a CRL point or the no-revocation-available extension,
            // depending on AttributeCertificateRevocationEnabled.
            if (crlEnabled)
            {
                certGen.SetCrlDistributionPoint(new Uri($"http://{domain}/crls/{ca.RepositoryName}.crl"));
            }
            else
            {
                certGen.SetExtensionNoRevocationAvailable();
            }
            certFormatter.FormatAttributeCertificate(certGen, order.GetParameters(), order.Template?.GetParameters(), caCertWithKey.Certificate);
            // Generation is asked to validate the result.
            return certGen.Generate(validate: true);
        }

        #endregion

        /// <summary>
        /// Throws CertificateNotFound instead of returning null, so callers can use the result
        /// directly.
        /// </summary>
        public async Task<Entities.Certificate> GetCertificateAsync(Guid id)
        {
            var certificate = await EntitiesRepository.GetCertificateAsync(id);
            if (certificate == null)
            {
                throw new ApiException(ErrorCodes.CertificateNotFound, $"Certificate not found: {id}");
            }

            return certificate;
        }

        public async Task RevokeCertificateAsync(Entities.Certificate certificate)
        {
            // Checked first so that revoking an already revoked certificate fails instead of
            // overwriting its date.
            ensureNotRevoked(certificate);
            certificate.DateRevokedExplicitly = timeProvider.Now;
            // The event type depends on whether the revoked certificate is a CA. The save after it
            // persists both the revocation date and the event.
            addEvent(certificate.IsCA ? EventTypes.CaRevoked : EventTypes.CertificateRevoked, certificate, isCA: certificate.IsCA);
            await this.EntitiesRepository.SaveChangesAsync();
        }

        private void ensureNotRevoked(Entities.Certificate certificate)
        {
            // The revocation date in the message uses the "u" universal sortable format.
            if (certificate.IsCurrentlyRevoked(timeProvider, out var dateRevoked))
            {
                throw new ApiException(ErrorCodes.CertificateAlreadyRevoked, $"The certificate {certificate.Id} has already been revoked on {dateRevoked:u}");
            }
        }

        /// <summary>
        /// Lists non-CA certificates only. CA and its Key are included because the subscription
        /// filter goes through CA.Key.SubscriptionId.
        /// </summary>
        public async Task<PaginatedSearchResponse<Entities.Certificate>> GetCertificatesAsync(PaginatedSearchParams searchParams, bool validOnly)
        {
            var query = this.EntitiesRepository.Certificates.Include(c => c.CA)
                .ThenInclude(c => c.Key).Where(c => !c.IsCA);

            if (RequestSubscription.HasValue)
            {
                EnsureNormalSubscriptionSpecified();
                query = query
                    .Where(c => c.CA.Key.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
            }

            query = query.WithSearchTerm(searchParams.Q);

            if (validOnly)
            {
                // Captured once as UTC so the validity bounds and the revocation test compare
                // against the same instant.
                var now = timeProvider.Now.UtcDateTime;
                query = query
                    .Where(c => c.DateEffectiveUtc <= now && now <= c.DateExpiresUtc).WhereIsNotRevoked(now);
            }

            query = query.OrderBy(a => a.DateIssuedUtc, searchParams.Order);

            // The count is taken before Skip and Take, so it reports every match rather than the
            // page size.
            var count = await query.CountAsync();

            var certificates = await query
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .ToListAsync();

            return new PaginatedSearchResponse<Entities.Certificate>(certificates, count);
        }

        /// <summary>
        /// Lists every certificate issued by the given CA. Unlike GetCertificatesAsync, it has no
        /// IsCA filter and no validity filter.
        /// </summary>
        public async Task<PaginatedSearchResponse<Entities.Certificate>> GetCertificatesFromCAAsync(
            Entities.CA ca, PaginatedSearchParams searchParams)
        {
            var query = this.EntitiesRepository.Certificates.Include(c => c.CA)
                .ThenInclude(c => c.Key).Where(c => c.CAId == ca.Id);

            if (RequestSubscription.HasValue)
            {
                EnsureNormalSubscriptionSpecified();
                query = query
                    .Where(c => c.CA.Key.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
            }

            query = query.WithSearchTerm(searchParams.Q);

            query = query.OrderBy(a => a.DateIssuedUtc, searchParams.Order);

            var count = await query.CountAsync();

            var certificates = await query
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .ToListAsync();

            return new PaginatedSearchResponse<Entities.Certificate>(certificates, count);
        }

        public async Task<CertificateModel2> GetModelAsync(Entities.Certificate certificate, bool fillContent)
        {
            // The stored blob is keyed by certificate id and decoded according to the
            // certificate's Kind.
            var bytes = await BlobStorage.GetAsync(BlobStorageFolders.Certificates, certificate.Id);
            var decodedCert = Classes.Util.DecodeCertificate(bytes, certificate.Kind);
            CertificateParameters? parameters = null;

            // Parameters are decoded only when a format was recorded; otherwise the model gets
            // null parameters.
            if (certificate.Format != null)
            {
                parameters = certificateFormatterProvider.GetCertificateFormatter(certificate.Format.Value).DecodeCertificate(decodedCert);
            }

            return ModelConverter.ToModel2(certificate, decodedCert, parameters, fillContent);
        }

        public async Task<CertificateModel2<TParameters>> GetModelAsync<TParameters>(Entities.Certificate certificate, bool fillContent) where TParameters : CertificateParameters
        {
            var bytes = await BlobStorage.GetAsync(BlobStorageFolders.Certificates, certificate.Id);
            var decodedCert = Classes.Util.DecodeCertificate(bytes, certificate.Kind);
            // The cast throws InvalidCastException if the formatter for the stored format returns
            // a different parameter type than TParameters.
            var parameters = certificate.Format != null ? (TParameters)certificateFormatterProvider.GetCertificateFormatter(certificate.Format.Value).DecodeCertificate(decodedCert) : null;
            return ModelConverter.ToModel2(certificate, decodedCert, parameters, fillContent);
        }

        /// <summary>
        /// Prepares a signable agreement for an order. The document is stored under a new blob id,
        /// and the returned session holds that id with the hash to be signed.
        /// </summary>
        public async Task<(DocumentSignatureSession session, ToSignDocumentModel toSign)> StartAgreementSignatureAsync(
            Order order, string csr, KeyMedia? keyMedia)
        {
            var csrObj = validateKey(order, csr, keyMedia);
            // The agreement hash always uses the default digest algorithm, not the order's or the
            // CA's.
            var digestAlg = CryptoUtil.DefaultDigestAlgorithm;
            // Validity here is a duration: the time left until the explicit end, or the template
            // validity.
            var validity = order.ValidityEnd != null ? order.ValidityEnd.Value - timeProvider.Now : order.Template!.Validity!.Value;

            var ca = await this.EntitiesRepository.GetRequiredCAAsync(order.CAId);
            var documentGenerator = documentGeneratorProvider.GetDefaultDocumentGenerator();

            string text;
            var agreementBlobId = Guid.NewGuid();
            // The CryptoStream wraps the blob write stream, so the hash covers exactly the bytes
            // written to storage.
            var hasher = digestAlg.GetCsp();

            // Generates the document and computes its hash
            using (var outStream = await BlobStorage.OpenWriteAsync(BlobStorageFolders.AgreementsToSign, agreementBlobId))
            using (var hashingOutStream = new CryptoStream(outStream, hasher, CryptoStreamMode.Write))
            {
                text = await documentGenerator.GenerateCertificateAgreementAsync(hashingOutStream, order, ca,
                    csrObj.SubjectPublicKey, validity);
            }

            // hasher.Hash is read only after the using blocks close, because disposing the
            // CryptoStream finishes the hash.
            var session = new DocumentSignatureSession
            {
                BlobId = agreementBlobId,
                ToSignHash = hasher.Hash!,
                DigestAlgorithm = this.ModelConverter.ToModel(digestAlg)
            };

            // The client receives the hash and the digest algorithm to sign, the content type and
            // the document text.
            var toSign = new ToSignDocumentModel
            {
                ToSignHash = session.ToSignHash,
                DigestAlgorithm = session.DigestAlgorithm,
                ContentType = documentGenerator.CertificateAgreementContentType,
                Text = text
            };

            return (session, toSign);
        }


    }
}
