/*
 * Produces signatures over hashes supplied by the caller, using a remotely managed certificate,
 * either as raw signed digests or as detached CAdES (CMS) signatures. HandleSignaturesAsync checks
 * the authorization claims, may revoke a one-time token, and then hands off to SignHashesAsync.
 * That method builds a CadesSigner for each CMS item and turns every item into a digest. It signs
 * the whole batch in one remote call, pairs the results back by position, finishes the CMS
 * signatures locally and adds to the certificate's usage count. GetTrustArbitratorAndPolicyAsync
 * picks the generation policy depending on whether any timestampers are configured.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Commons.TrustArbitrator;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Attributes;
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.PolicyWrappers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OpenIddict.Core;
using OpenIddict.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Certificate = Melsano.Psc.Site.Entities.Certificate;
using ErrorCodes = Melsano.Psc.Api.ErrorCodes;

namespace Melsano.Psc.Site.Business
{
    public class SignatureService
    {
        private readonly ModelConverter mc;
        private readonly ExceptionBuilder exception;
        private readonly IAmpliaCertificateManagementService certificateManagementService;
        private readonly ITrustArbitratorService arbitratorService;
        private readonly PscTokenRepository pscTokenRepository;
        private readonly CertificateRepository certificateRepository;
        private readonly CertificateService certificateService;
        private readonly OpenIddictTokenManager<PscToken> tokenManager;
        private readonly IOptions<TimestampConfig> timestampConfig;
        private readonly AppTimestampRequester timestampRequester;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly ILogger<SignatureService> logger;

        public SignatureService(
            ModelConverter mc,
            ExceptionBuilder exception,
            IAmpliaCertificateManagementService certificateManagementService,
            ITrustArbitratorService arbitratorService,
            PscTokenRepository pscTokenRepository,
            CertificateRepository certificateRepository,
            CertificateService certificateService,
            OpenIddictTokenManager<PscToken> tokenManager,
            IOptions<TimestampConfig> timestampConfig,
            AppTimestampRequester timestampRequester,
            IOptions<AppGeneralConfig> generalConfig,
            ILogger<SignatureService> logger)
        {
            this.mc = mc;
            this.exception = exception;
            this.certificateManagementService = certificateManagementService;
            this.arbitratorService = arbitratorService;
            this.pscTokenRepository = pscTokenRepository;
            this.certificateRepository = certificateRepository;
            this.certificateService = certificateService;
            this.tokenManager = tokenManager;
            this.timestampConfig = timestampConfig;
            this.timestampRequester = timestampRequester;
            this.generalConfig = generalConfig;
            this.logger = logger;
        }

        /// <summary>
        /// The checks run in a fixed order: scope first, then the certificate is loaded, then the
        /// single-signature rule is checked, and the token is consumed before any signing starts.
        /// </summary>
        public async Task<SignatureResponseModel> HandleSignaturesAsync(
            List<ToSignHashData> toSignHashes,
            SignatureAuthorizationClaims signatureClaims,
            bool saveCertificateUsageChange = true)
        {
            if (!signatureClaims.CanSign)
                throw exception.Api(ErrorCodes.INSUFFICIENT_SCOPE, new { Scope = signatureClaims.Scope });

            // Get certificate from database
            var certificate = await certificateService.GetCertificateByIdAsync(signatureClaims.CertificateId);

            // For example, with EnsureSingleSignature set, a list of two hashes is rejected with
            // HashesLength = 2 before any token is revoked.
            if (signatureClaims.EnsureSingleSignature && toSignHashes.Count != 1)
                throw exception.Api(ErrorCodes.SIGNATURE_NOT_SINGLE, new { HashesLength = toSignHashes.Count });

            // Revocation comes before signing, so a token is already spent if SignHashesAsync
            // later throws. A null TokenId skips revocation even when revocation is requested.
            if (signatureClaims.ShouldRevokeTokenAfterUse && signatureClaims.TokenId != null)
                await consumeTokenAsync(signatureClaims.TokenId);

            var sigModels = await SignHashesAsync(
                toSignHashes,
                certificate,
                signatureClaims.ManagedCertificateSession,
                saveCertificateUsageChange);

            return mc.ToModel(certificate, sigModels);
        }

        /// <summary>
        /// A token that is not in Valid status and a token whose revocation returns false both
        /// yield the same INSUFFICIENT_SCOPE error, so a second use of a one-time token is refused.
        /// </summary>
        private async Task consumeTokenAsync(string tokenId)
        {
            var token = await pscTokenRepository.SelectByIdRequiredAsync(tokenId);
            if (!await tokenManager.HasStatusAsync(token, OpenIddictConstants.Statuses.Valid) ||
                !await tokenManager.TryRevokeAsync(token))
            {
                throw exception.Api(ErrorCodes.INSUFFICIENT_SCOPE, new { TokenId = tokenId });
            }
        }

        /// <summary>
        /// Results are matched to inputs purely by position, so the order of the hashes list is
        /// kept end to end and decides which signature belongs to which request.
        /// </summary>
        public async Task<List<SignatureModel>> SignHashesAsync(
            List<ToSignHashData> hashes,
            Certificate certificate,
            string serializedSession,
            bool saveCertificateUsageChange = true)
        {
            (var ta, var policy) = await GetTrustArbitratorAndPolicyAsync();

            var pkCert = await certificateService.GetPkCertificateAsync(certificate);

            // Validation depends on configuration; when it is on, an invalid certificate stops the
            // whole batch before any remote call.
            if (generalConfig.Value.ValidateCertificateBeforeSignatures)
                validateCertificate(pkCert, ta);

            // The dictionary is keyed by the ToSignHashData objects themselves, and the lookups
            // below reuse the same instances. ToDictionary throws if two CMS items compare equal.
            var cadesSigners = hashes
                .Where(h => h.SignatureFormat == SignatureFormats.Cms)
                .ToDictionary(h => h, h => CreateCmsSigner(h, pkCert, policy));

            // A raw item sends its hash unchanged. A CMS item sends the digest of the bytes its
            // signer generated. The output list keeps the input order.
            var toSignHashes = hashes.ConvertAll(h =>
            {
                return h.SignatureFormat switch
                {
                    SignatureFormats.Raw => prepareRaw(h),
                    SignatureFormats.Cms => prepareCms(cadesSigners[h].toSignBytes, cadesSigners[h].signatureAlgorithm),
                    _ => throw new NotSupportedException($"Unsupported signature format: {h.SignatureFormat}")
                };
            });

            // The remote session arrives as a serialized string and is rebuilt here for the single
            // batch call below.
            var session = ApiSession.Deserialize<ManagedCertificateSession>(serializedSession);

            var signedHashes = await certificateManagementService.SignHashesAsync(session, toSignHashes);

            // Zip pairs the first input with the first returned signature, the second with the
            // second, and so on, and it stops at the shorter sequence. Each input therefore gets a
            // model only if the service returns one signature per request, in request order.
            var hashesToSign = hashes
                .Zip(signedHashes, (hashData, signature) => (hashData, signature))
                .ToList();

            var signatureModels = hashesToSign.ConvertAll(hs =>
            {
                return hs.hashData.SignatureFormat switch
                {
                    SignatureFormats.Raw => mc.ToModel(hs.hashData, hs.signature),
                    SignatureFormats.Cms => finishCms(cadesSigners[hs.hashData].signer, cadesSigners[hs.hashData].toSignBytes, hs.hashData, hs.signature),
                    _ => throw new NotSupportedException($"Unsupported signature format: {hs.hashData.SignatureFormat}")
                };
            });

            // The usage count grows by the number of hashes requested, so three hashes add 3.
            // saveCertificateUsageChange is passed through to the repository as given.
            await certificateRepository.IncrementCertificateUsageAsync(certificate, hashes.Count, saveCertificateUsageChange);

            return signatureModels;
        }

        /// <summary>
        /// Validates against the same trust arbitrator that the signing policy uses. The full
        /// result is logged, and only the joined error messages go into the API error.
        /// </summary>
        private void validateCertificate(PKCertificate pkCert, ITrustArbitrator ta)
        {
            var vr = pkCert.Validate(ta);
            if (!vr.IsValid)
            {
                logger.LogError("Signing certificate is not valid:\r\n{validationResults}", vr.ToString());
                throw exception.Api(ErrorCodes.CERTIFICATE_INVALID, new { Message = vr.Errors.AggregateErrorMessages() });
            }
        }

        /// <summary>
        /// Builds a detached CAdES signer over a digest the caller already computed, without
        /// encapsulated content, so the original data is never needed. GenerateToSignBytes returns
        /// the bytes to sign and the signature algorithm the signer chose. The same signer instance
        /// must later receive the remote signature.
        /// </summary>
        public (CadesSigner signer, byte[] toSignBytes, SignatureAlgorithm signatureAlgorithm) CreateCmsSigner(ToSignHashData data, PKCertificate pkCert, ICadesPolicyMapper policy)
        {
            var signer = new CadesSigner();
            signer.SetDataDigestToSign(DigestAlgorithm.GetInstanceByOid(data.HashAlgorithm), data.Hash);
            signer.SetSigningCertificate(pkCert);
            signer.SetEncapsulatedContent(false);
            signer.SetPolicy(policy);
            signer.SetTimestampRequester(timestampRequester);
            var toSignBytes = signer.GenerateToSignBytes(out var signatureAlgorithm);
            return (signer, toSignBytes, signatureAlgorithm!);
        }

        /// <summary>
        /// Raw signing sends the caller's hash as it is, tagged with the digest algorithm named by
        /// its OID.
        /// </summary>
        private DigestAlgorithmAndValueModel prepareRaw(ToSignHashData data)
        {
            var digestAlgorithm = DigestAlgorithm.GetInstanceByOid(data.HashAlgorithm);
            var hashData = data.Hash;

            return new()
            {
                Algorithm = Utils.ToAmpliaApiEnum(digestAlgorithm),
                Value = hashData
            };
        }

        /// <summary>
        /// The remote service signs digests, so the signer's to-sign bytes are hashed here with the
        /// digest algorithm of the signature algorithm the signer chose.
        /// </summary>
        private DigestAlgorithmAndValueModel prepareCms(byte[] toSignBytes, SignatureAlgorithm signatureAlgorithm)
        {
            var hashData = signatureAlgorithm.DigestAlgorithm.ComputeHash(toSignBytes);

            return new()
            {
                Algorithm = Utils.ToAmpliaApiEnum(signatureAlgorithm.DigestAlgorithm),
                Value = hashData
            };
        }

        /// <summary>
        /// Injects the remotely produced signature together with the exact to-sign bytes generated
        /// earlier. ComputeSignature then assembles the final CMS, including any timestamp from the
        /// configured requester.
        /// </summary>
        private SignatureModel finishCms(CadesSigner signer, byte[] toSignBytes, ToSignHashData data, byte[] signedHash)
        {
            signer.SetPrecomputedSignature(signedHash, toSignBytes);
            signer.ComputeSignature();
            var signature = signer.GetSignature();

            return mc.ToModel(data, signature);
        }

        /// <summary>
        /// The policy is PKI Brazil AD-RT ("Tempo") when at least one timestamper is configured,
        /// and AD-RB ("Basica") when the list is null or empty. The chosen policy is wrapped
        /// together with the general configuration and the trust arbitrator.
        /// </summary>
        public async Task<(ITrustArbitrator ta, ICadesPolicyMapper policy)> GetTrustArbitratorAndPolicyAsync()
        {
            var ta = await arbitratorService.GetTrustArbitratorAsync();

            var policy = new CadesPolicyMapperWrapper(
                timestampConfig.Value.Timestampers?.Any() ?? false
                    ? CadesPoliciesForGeneration.GetPkiBrazilAdrTempo()
                    : CadesPoliciesForGeneration.GetPkiBrazilAdrBasica(),
                generalConfig,
                ta);

            return (ta, policy);
        }
    }
}
