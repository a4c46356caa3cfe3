/*
 * Produces XML signatures in two remote phases, extends archival timestamps on signed XML, and
 * opens signed XML to list and optionally validate its signers. PrepareAsync reads the subject
 * file and builds a signer through getSignerAsync, which resolves the policy in
 * getSignaturePolicyAsync. It stores the signer's transfer data in blob storage under a new id and
 * returns the bytes to sign with a small JSON state. CompleteAsync needs that state: it rebuilds
 * the signer from the passed parameters, reloads the transfer data and applies the external
 * signature. OpenAsync builds validation policies through getValidationPoliciesAsync and
 * getAcceptablePoliciesAsync and maps each signature to a model with toModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Xml;
using Melsano.Pki.Exceptions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.XmlSignature;

namespace Melsano.TelreTo.Site.Services.RemoteSignature {

    /// <summary>
    /// Holds only injected services and keeps no per-request fields. Everything that links a
    /// prepare call to its complete call travels in the serialized state string and the blob it
    /// points to.
    /// </summary>
    public class XadesSignatureService : ISignatureService {

        private SignatureSubjectResolver signatureSubjectResolver;
        private BlobStorage blobStorage;
        private TimestampService timestampService;
        private IOptions<AppGeneralConfig> appGeneralConfig;
        private ModelConverter modelConverter;
        private TransactionLimitingService transactionLimitingService;
        private TrustArbitratorProvider trustArbitratorProvider;

        public XadesSignatureService(
            SignatureSubjectResolver signatureSubjectResolver,
            BlobStorage blobStorage,
            TimestampService timestampService,
            IOptions<AppGeneralConfig> appGeneralConfig,
            ModelConverter modelConverter,
            TransactionLimitingService transactionLimitingService,
            TrustArbitratorProvider trustArbitratorProvider) {
            this.signatureSubjectResolver = signatureSubjectResolver;
            this.blobStorage = blobStorage;
            this.timestampService = timestampService;
            this.appGeneralConfig = appGeneralConfig;
            this.modelConverter = modelConverter;
            this.transactionLimitingService = transactionLimitingService;
            this.trustArbitratorProvider = trustArbitratorProvider;
        }

        /// <summary>
        /// Both flags are false. Accordingly, ExtractEncapsulatedContent and the OpenAsync
        /// overloads that take a data-file stream or data hashes all throw NotSupportedException.
        /// </summary>
        public bool CanOpenDataFile => false;

        public bool CanExtractEncapsulatedContent => false;

        /// <summary>
        /// Cancellation is checked before any work and again after the to-sign bytes are computed.
        /// A request cancelled at either point therefore stores no transfer data.
        /// </summary>
        public async Task<RemoteSignatureParametersAndState> PrepareAsync(SignatureParameters parameters, CancellationToken ct) {
            try {
                ct.ThrowIfCancellationRequested();
                var toSignFileBytes = await getToSignFileAsync(parameters);
                var signer = await getSignerAsync(toSignFileBytes, parameters);
                // GetToSign yields the bytes the remote holder of the key must sign and, through
                // the out parameter, the transfer data that SetPrecomputedSignature needs later in
                // CompleteAsync.
                var toSign = signer.GetToSign(out var transferDataBytes);
                ct.ThrowIfCancellationRequested();
                // A fresh Guid per preparation gives each pending signature its own blob, so
                // concurrent preparations never share transfer data.
                var transferDataBlobId = Guid.NewGuid();
                await this.blobStorage.PutAsync(BlobStorageFolders.TransferDatas, transferDataBlobId, transferDataBytes);
                // The state carries only the blob id; its JSON form is an object with a single
                // "td" property.
                var state = new XadesSignatureState() {
                    TransferDataBlobId = transferDataBlobId
                };
                return new RemoteSignatureParametersAndState(toSign, state.Serialize());
            } catch (Melsano.Pki.ValidationException ex) {
                throw new CertificateValidationException(parameters.Certificate, ex.ValidationResults, ex);
            }
        }

        /// <summary>
        /// No cancellation token is taken here. The signer is rebuilt from whatever parameters and
        /// subject are passed; nothing checks them against the values used in PrepareAsync. When
        /// the policy needs a timestamp, the transaction limit check and timestamp requester setup
        /// in getSignerAsync run again in this phase.
        /// </summary>
        public async Task CompleteAsync(SignatureParameters parameters, string state, byte[] signature, Stream outStream) {
            try {
                var stateObj = XadesSignatureState.Deserialize(state);
                var xmlBytes = await getToSignFileAsync(parameters);
                // The transfer data is read back by the id from the state. It is not deleted from
                // blob storage here.
                var transferData = await blobStorage.GetAsync(BlobStorageFolders.TransferDatas, stateObj.TransferDataBlobId);
                var signer = await getSignerAsync(xmlBytes, parameters);
                // The precomputed signature and its transfer data must be set before
                // ComputeSignature, which then assembles the signature element from them.
                signer.SetPrecomputedSignature(signature, transferData);
                signer.ComputeSignature();
                // The whole signed XML is written to the caller's stream, which is left open for
                // the caller to manage.
                await outStream.WriteAsync(signer.GetSignedXml());
            } catch (Melsano.Pki.ValidationException ex) {
                throw new CertificateValidationException(parameters.Certificate, ex.ValidationResults, ex);
            }
        }

        /// <summary>
        /// The timestamp tier and requester are obtained first, even when the method later returns
        /// early without extending.
        /// </summary>
        public async Task<ExtendArchivalSignatureResult> ExtendArchivalAsync(SignatureSubject subject, SubscriptionTrustArbitrator trustArbitrator, int minDaysToExtend) {
            var tierId = trustArbitratorProvider.GetTimestampTier(trustArbitrator);
            var timestampRequester = await timestampService.GetTimestampRequesterStoreAsync(tierId);
            // Load document
            var doc = new XmlDocument() {
                PreserveWhitespace = true
            };
            // The using declaration keeps the subject stream open until the method returns,
            // covering the editor's work on the loaded document.
            using var toExtendFileStream = await signatureSubjectResolver.OpenReadToSignFileAsync(subject);
            // Malformed XML and a signature that references a missing element are turned into
            // ApiException by these two wrappers rather than surfacing as library exceptions.
            LoadXmlDocument(() => doc.Load(toExtendFileStream));
            var signatureEditor = MapXmlSignatureErrors(() => XmlSignatureEditor.Open(doc));
            // Attempt to find signature to extend
            var sigsWithArchive = signatureEditor.Signatures.Where(x => x.ArchiveTimestamps.Count > 0);
            if (!sigsWithArchive.Any()) {
                throw new ApiException(ErrorCodesV2.ExtendArchivalSignatureOperationNoSignatureWithArchive, "The XML file does not have any XML signature with archive timestamp to extend");
            }
            // When several signatures carry archive timestamps, the last one in the editor's order
            // is extended, and its last archive timestamp is treated as current.
            var signatureToExtend = sigsWithArchive.Last();
            // Check timestamp expiration date
            var currentTimestamp = signatureToExtend.ArchiveTimestamps.Last().EncapsulatedTimestamp;
            // Expiry is the end of validity of the signing certificate of the timestamp's first
            // signer.
            var tstExpirationDate = currentTimestamp.Signers.First().SigningCertificate.ValidityEnd;
            // A timestamp that has already expired is rejected rather than extended.
            if (tstExpirationDate < DateTimeOffset.Now) {
                throw new ApiException(ErrorCodesV2.ExtendArchivalSignatureOperationTimestampAlreadyExpired, "The latest XML archive timestamp is already expired");
            }
            // Example: with minDaysToExtend 30 and expiry 45 days away, 45 > 30, so the result
            // carries only CurrentTimestamp and no ExtendedContent. With expiry 20 days away the
            // method goes on to extend. A value of zero or less always extends.
            if (minDaysToExtend > 0) {
                var minVerificationTime = TimeSpan.FromDays(minDaysToExtend);
                if (tstExpirationDate - DateTimeOffset.Now > minVerificationTime) {
                    return new ExtendArchivalSignatureResult() {
                        CurrentTimestamp = currentTimestamp
                    };
                }
            }
            // Existing signatures are checked against the PKI Brazil validation policy, with the
            // caller's trust arbitrator overriding the policy's own.
            var validationPolicy = new XmlPolicyWrapper(XmlPoliciesForValidation.GetPkiBrazil()) {
                OverrideTrustArbitrator = trustArbitrator
            };
            // The limit check runs only on the path that actually requests a new timestamp, after
            // the early-return check above.
            await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.TimestampWithRevocationInfo);
            try {
                // NewTimestamp is read from the requester after ExtendArchiving, which is the call
                // that uses the requester.
                var extendedContent = signatureEditor.ExtendArchiving(signatureToExtend, timestampRequester, validationPolicy);
                return new ExtendArchivalSignatureResult() {
                    ExtendedContent = extendedContent,
                    CurrentTimestamp = currentTimestamp,
                    NewTimestamp = timestampRequester.Timestamp
                };
            } catch (InvalidArchiveOperationException ex) {
                // Only InvalidArchiveOperationException is mapped to an API error; other
                // exceptions from the extension propagate unchanged.
                throw new ApiException(ErrorCodesV2.ExtendArchivalSignatureOperationFailed, "Failed to extend xml archival signature", ex);
            }
        }

        /// <summary>
        /// With null options, every found signature is listed without validation results. Otherwise
        /// signatures are validated against the policies built from the options.
        /// </summary>
        public async Task<OpenSignatureResult> OpenAsync(Stream stream, SignatureValidationOptions validationOptions) {
            // Load document
            var document = new XmlDocument() {
                PreserveWhitespace = true
            };
            LoadXmlDocument(() => document.Load(stream));
            var signatures = MapXmlSignatureErrors(() => new XmlSignatureLocator(document).GetSignatures());
            var result = new OpenSignatureResult();
            if (validationOptions == null) {
                result.Signers = signatures.ConvertAll(s => toModel(s, null));
            } else {
                // Yielding makes the rest of the method run as a continuation, so the caller gets
                // control back before the validation work starts.
                await Task.Yield();
                var policies = await getValidationPoliciesAsync(validationOptions);
                // MaxSignaturesToValidate can leave some signatures out of the result map, so the
                // lookup below falls back to null results for them.
                var vrs = signatures.ValidateSignatures(policies, validationOptions.TrustUncertifiedSigningTime, validationOptions.MaxSignaturesToValidate);
                result.Signers = signatures.ConvertAll(s => toModel(s, vrs.TryGetValue(s, out var vr) ? vr : null));
            }
            return result;
        }

        public Task<OpenSignatureResult> OpenAsync(Stream stream, Stream dataFileStream, SignatureValidationOptions validationOptions) {
            throw new NotSupportedException();
        }

        public Task<OpenSignatureResult> OpenAsync(Stream stream, IEnumerable<DigestAlgorithmAndValue> dataHashes, SignatureValidationOptions validationOptions) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parse errors become InvalidXmlContentError. An XmlException is reported with its own
        /// message. An InvalidDataException counts only when it wraps an XmlException, and then the
        /// inner message is used. Any other exception passes through unchanged.
        /// </summary>
        public static void LoadXmlDocument(Action loadAction) {
            try {
                loadAction();
            } catch (XmlException ex) {
                throw new ApiException(ErrorCodesV2.InvalidXmlContentError, ex.Message, ex);
            } catch (InvalidDataException ex) when (ex.InnerException is XmlException) {
                throw new ApiException(ErrorCodesV2.InvalidXmlContentError, ex.InnerException.Message, ex);
            }
        }

        /// <summary>
        /// Only exceptions whose message starts, by ordinal comparison, with the "Signed element
        /// not found" prefix are turned into an API error. The original message is appended after
        /// an explanatory sentence.
        /// </summary>
        public static T MapXmlSignatureErrors<T>(Func<T> action) {
            try {
                return action();
            } catch (Exception ex) when (ex.Message.StartsWith("Signed element not found", StringComparison.Ordinal)) {
                throw new ApiException(ErrorCodesV2.InvalidXmlContentError, "The XML file is inconsistent with its own signature: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Both signing phases read the whole subject into memory, because the signer is given the
        /// XML as a byte array.
        /// </summary>
        private async Task<byte[]> getToSignFileAsync(SignatureParameters parameters) {
            using (var buffer = new MemoryStream()) {
                using var toSignFileStream = await signatureSubjectResolver.OpenReadToSignFileAsync(parameters.Subject);
                await toSignFileStream.CopyToAsync(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Steps run in this order: resolve the policy, create the signer by type, set the optional
        /// insertion location, then set the certificate, XML and policy. A timestamp requester is
        /// attached only when the resolved policy returned a tier id, and that is also the only
        /// case where the transaction limit is checked.
        /// </summary>
        private async Task<XmlSigner> getSignerAsync(byte[] xmlBytes, SignatureParameters parameters) {
            var xmlPolicyMapper = await getSignaturePolicyAsync(parameters.Policy, parameters.TrustArbitrator, parameters.Options.IgnoreRevocationStatusUnknown);
            var options = parameters.Options.Xml;
            XmlSigner signer = createSigner(options);
            if (options.SignatureElementLocation != null) {
                var nsm = new NamespaceManager();
                // Each configured prefix is registered, so the XPath can use prefixed names. Null
                // Namespaces simply registers none.
                options.SignatureElementLocation.Namespaces?.ForEach(n => nsm.AddNamespace(n.Prefix, n.Uri));
                // The insertion option moves between the two enums by member name: ToString gives
                // the API name and Enum.Parse looks it up in the PKI enum. A name missing there
                // makes Enum.Parse throw ArgumentException.
                signer.SetSignatureElementLocation(options.SignatureElementLocation.XPath, nsm, (Melsano.Pki.Xml.XmlInsertionOptions)Enum.Parse(typeof(Melsano.Pki.Xml.XmlInsertionOptions), options.SignatureElementLocation.InsertionOption.ToString()));
            }
            signer.SetSigningCertificate(parameters.Certificate);
            signer.SetXml(xmlBytes);
            signer.SetPolicy(xmlPolicyMapper.PolicyMapper);
            if (xmlPolicyMapper.TimestampTierId.HasValue) {
                await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.TimestampWithRevocationInfo);
                signer.SetTimestampRequester(await timestampService.GetTimestampRequesterAsync(xmlPolicyMapper.TimestampTierId.Value));
            }
            return signer;
        }

        /// <summary>
        /// Element signing also needs the id of the element to sign, while full-document signing
        /// needs nothing more. Any other type value throws NotSupportedException.
        /// </summary>
        private XmlSigner createSigner(XmlSignatureOptions options) {
            switch (options.Type) {
                case Melsano.TelreTo.Api.XmlSignatureTypes.XmlElementSignature:
                    var elementSigner = new XmlElementSigner();
                    elementSigner.SetToSignElementId(options.ElementToSignId);
                    return elementSigner;
                case Melsano.TelreTo.Api.XmlSignatureTypes.FullXmlSignature:
                    return new FullXmlSigner();
                default:
                    throw new NotSupportedException($"XML signature type not supported: {options.Type}");
            }
        }

        /// <summary>
        /// Builds the signer model from the signature and, when validation ran, its results.
        /// Timestamp lists become empty lists rather than null when the signature has none.
        /// </summary>
        private SignerModel toModel(XmlSignature sig, ValidationResults vr) {
            // The date reference counts only when TryGetDateReference succeeds and reports it as
            // signing time or better; otherwise CertifiedDateReference stays null. The signed
            // entity type is cast by numeric value, so both enums must share member values.
            var model = new SignerModel() {
                Signature = modelConverter.ToModel(sig.SignatureAlgorithm, sig.SignatureValue),
                SignaturePolicy = sig.PolicyIdentifier != null ? modelConverter.ToModel(sig.PolicyIdentifier) : null,
                Certificate = modelConverter.ToModel(sig.SigningCertificate),
                SigningTime = sig.SigningTime,
                CertifiedDateReference = sig.TryGetDateReference(out var d, out var isSigningTimeOrBetter) && isSigningTimeOrBetter ? d : null,
                ValidationResults = vr != null ? modelConverter.ToModel(vr) : null,
                XmlSignedEntityType = (Melsano.TelreTo.Api.XmlSignature.XmlSignedEntityTypes)sig.SignedEntityType,
                XmlSignedElement = toModel(sig.SignedElement),
                Timestamps = sig.SignatureTimestamps?.ConvertAll(t => modelConverter.ToModel(t.EncapsulatedTimestamp)) ?? new List<CadesTimestampModel>(),
                ArchiveTimestamps = sig.ArchiveTimestamps?.ConvertAll(t => modelConverter.ToModel(t.EncapsulatedTimestamp)) ?? new List<CadesTimestampModel>(),
            };
            // Date prefers the certified reference, then the claimed signing time. For example,
            // with no certified reference and a signing time present, Date is the signing time.
            // With neither, it is the type's default value.
            model.Date = model.CertifiedDateReference ?? model.SigningTime ?? default;
            if (vr != null) {
                // A trust anchor is detected only for validated signatures, and a default Date is
                // passed as null, meaning no date.
                model.StandardTrustAnchor = trustArbitratorProvider.DetectStandardTrustAnchor(sig.SigningCertificate, model.Date == default ? null : model.Date);
            }
            return model;
        }

        /// <summary>
        /// Copies only the element's local name, namespace and attributes (local name, value,
        /// namespace), in attribute order. A null element gives a null model.
        /// </summary>
        private XmlElementModel toModel(XmlElement e) {
            if (e == null) {
                return null;
            }
            var model = new XmlElementModel {
                LocalName = e.LocalName,
                NamespaceUri = e.NamespaceURI,
                Attributes = e.Attributes?.Cast<XmlAttribute>().Select(att => {
                    return new XmlAttributeModel {
                        LocalName = att.LocalName,
                        Value = att.Value,
                        NamespaceUri = att.NamespaceURI
                    };
                }).ToList()
            };
            return model;
        }

        /// <summary>
        /// Maps a policy id to a generation policy, whether a trust arbitrator is required, and
        /// whether timestamping is needed. With no policy, the configured default is used: Basic or
        /// WithTime, and only WithTime needs a timestamp. The four implicit or COD ids demand a
        /// caller arbitrator. AdrTempo, AdrArquivamento and AdrCompleta need timestamping. Unknown
        /// ids throw NotSupportedException.
        /// </summary>
        private async Task<(IXmlPolicyMapper PolicyMapper, Guid? TimestampTierId)> getSignaturePolicyAsync(SignaturePolicy policy, SubscriptionTrustArbitrator trustArbitrator, bool ignoreRevocationStatusUnknown) {
            // A supplied policy must be of the XAdES type; a null policy skips this check and
            // falls to the configured default.
            policy?.EnsureIsOfType(SignatureTypes.Xades);
            var policyId = policy?.Id;
            var timestampingRequired = false;
            var isCodSpec = false;
            DigestAlgorithm preferredDigestAlgorithm = null;
            IXmlPolicyMapper policyMapper;
            bool requiresTrustArbitrator;
            if (policyId == null) {
                policyMapper = appGeneralConfig.Value.DefaultSignaturePolicy switch {
                    SignaturePolicies.Basic => XmlPoliciesForGeneration.GetPkiBrazilAdrBasica(includeSigningTime: true),
                    SignaturePolicies.WithTime => XmlPoliciesForGeneration.GetPkiBrazilAdrTempo(),
                    _ => throw new NotSupportedException($"Signature policy not supported: {appGeneralConfig.Value.DefaultSignaturePolicy}")
                };
                timestampingRequired = appGeneralConfig.Value.DefaultSignaturePolicy == SignaturePolicies.WithTime;
                requiresTrustArbitrator = false;
            } else if (policyId == StandardXmlSignaturePolicies.XadesBes) {
                policyMapper = XmlPoliciesForGeneration.GetXadesBasic(trustArbitrator);
                requiresTrustArbitrator = true;
            } else if (policyId == StandardXmlSignaturePolicies.XmlDSigBasic) {
                policyMapper = XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator);
                requiresTrustArbitrator = true;
            } else if (policyId == StandardXmlSignaturePolicies.CodSha1) {
                // Both COD variants wrap the XmlDSig basic policy and set IsCodSpec. The SHA-1
                // variant also forces SHA-1 digests, while the SHA-256 variant leaves the
                // preferred digest unset.
                policyMapper = new XmlPolicyWrapper(XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator));
                preferredDigestAlgorithm = DigestAlgorithm.SHA1;
                isCodSpec = true;
                requiresTrustArbitrator = true;
            } else if (policyId == StandardXmlSignaturePolicies.CodSha256) {
                policyMapper = new XmlPolicyWrapper(XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator));
                isCodSpec = true;
                requiresTrustArbitrator = true;
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacional) {
                policyMapper = XmlPoliciesForGeneration.GetNFePadraoNacional();
                requiresTrustArbitrator = false;
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacionalSha256) {
                // Same generation policy as the plain NFe id, but SHA-256 is set as the preferred
                // digest.
                policyMapper = XmlPoliciesForGeneration.GetNFePadraoNacional();
                preferredDigestAlgorithm = DigestAlgorithm.SHA256;
                requiresTrustArbitrator = false;
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica) {
                policyMapper = XmlPoliciesForGeneration.GetPkiBrazilAdrBasica(includeSigningTime: true);
                requiresTrustArbitrator = false;
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo) {
                policyMapper = XmlPoliciesForGeneration.GetPkiBrazilAdrTempo();
                timestampingRequired = true;
                requiresTrustArbitrator = false;
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrArquivamento) {
                policyMapper = XmlPoliciesForGeneration.GetPkiBrazilAdrArquivamento();
                timestampingRequired = true;
                requiresTrustArbitrator = false;
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrCompleta) {
                policyMapper = XmlPoliciesForGeneration.GetPkiBrazilAdrCompleta();
                timestampingRequired = true;
                requiresTrustArbitrator = false;
            } else {
                throw new NotSupportedException($"Unsupported signature policy: {policyId}");
            }
            // The ids that require an arbitrator are all non-null, so policy.Id in the message
            // below cannot fail on a null policy.
            if (requiresTrustArbitrator && trustArbitrator == null) {
                throw new ApiException(ErrorCodesV2.NoSecurityContextError, $"The signature policy {policy.Id} requires a security context");
            }
            // When the caller gave no arbitrator, one is created from the policy, and that same
            // arbitrator then decides the timestamp tier.
            trustArbitrator ??= await trustArbitratorProvider.CreateFromPolicyAsync(policy);
            // Every result is wrapped so the arbitrator, revocation handling, digest preference
            // and COD flag apply the same way whichever branch chose the base policy.
            return (new XmlPolicyWrapper(policyMapper) {
                OverrideTrustArbitrator = trustArbitrator,
                IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown,
                PreferredDigestAlgorithm = preferredDigestAlgorithm,
                IsCodSpec = isCodSpec,
            }, timestampingRequired ? trustArbitratorProvider.GetTimestampTier(trustArbitrator) : null);
        }

        public void ExtractEncapsulatedContent(Stream stream, Stream outStream) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Explicit policies expand into version-specific specs. The default mapper comes from
        /// DefaultSignaturePolicy when given. Without it, and with no explicit policies, XmlDSig
        /// basic is used. With explicit policies but no default, null is passed to the catalog.
        /// </summary>
        private async Task<IXmlPolicyMapperBySignature> getValidationPoliciesAsync(SignatureValidationOptions options) {
            var explicitPolicies = new List<XmlPolicySpec>();
            if (options.AcceptableExplicitPolicies != null) {
                foreach (var policy in options.AcceptableExplicitPolicies) {
                    var specs = await getAcceptablePoliciesAsync(policy, options.TrustArbitrator, options.IgnoreRevocationStatusUnknown);
                    explicitPolicies.AddRange(specs);
                }
            }
            IXmlPolicyMapper defaultPolicyMapper = null;
            if (options.DefaultSignaturePolicy != null) {
                (defaultPolicyMapper, _) = await getSignaturePolicyAsync(options.DefaultSignaturePolicy, options.TrustArbitrator, options.IgnoreRevocationStatusUnknown);
            } else if (explicitPolicies.Count == 0) {
                defaultPolicyMapper = new XmlPolicyWrapper(() => XmlPolicySpec.GetXmlDSigBasic(options.TrustArbitrator)) {
                    IgnoreRevocationStatusUnknown = options.IgnoreRevocationStatusUnknown
                };
            }
            return new XmlPolicyCatalog(explicitPolicies, defaultPolicyMapper);
        }

        /// <summary>
        /// Explicit policies must be versioned PKI Brazil ones; the two implicit policies are
        /// rejected with a dedicated error. For example, AdrBasica expands to four specs, V22 to
        /// V25, while AdrArquivamento and AdrCompleta expand to three, V23 to V25. Any other id
        /// throws NotSupportedException.
        /// </summary>
        private async Task<List<XmlPolicySpec>> getAcceptablePoliciesAsync(SignaturePolicy policy, SubscriptionTrustArbitrator trustArbitrator, bool ignoreRevocationStatusUnknown) {
            var policyId = policy.Id;
            if (policyId == StandardXmlSignaturePolicies.XadesBes || policyId == StandardXmlSignaturePolicies.XmlDSigBasic) {
                throw new ApiException(ErrorCodesV2.ImplicitPolicySpecsCannotBePassedExplicitly, $"The signature policy {policyId} cannot be used as one of the {nameof(SignatureValidationOptions.AcceptableExplicitPolicies)} because it is an implicit policy");
            }
            List<XmlPolicySpec> specs;
            if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica) {
                specs = new List<XmlPolicySpec> {
                    BrazilXmlPolicySpec.GetAdrBasicaV22(true),
                    BrazilXmlPolicySpec.GetAdrBasicaV23(true),
                    BrazilXmlPolicySpec.GetAdrBasicaV24(true),
                    BrazilXmlPolicySpec.GetAdrBasicaV25(true),
                };
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo) {
                specs = new List<XmlPolicySpec> {
                    BrazilXmlPolicySpec.GetAdrTempoV22(),
                    BrazilXmlPolicySpec.GetAdrTempoV23(),
                    BrazilXmlPolicySpec.GetAdrTempoV24(),
                    BrazilXmlPolicySpec.GetAdrTempoV25(),
                };
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrArquivamento) {
                specs = new List<XmlPolicySpec> {
                    BrazilXmlPolicySpec.GetAdrArquivamentoV23(),
                    BrazilXmlPolicySpec.GetAdrArquivamentoV24(),
                    BrazilXmlPolicySpec.GetAdrArquivamentoV25(),
                };
            } else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrCompleta) {
                specs = new List<XmlPolicySpec> {
                    BrazilXmlPolicySpec.GetAdrCompletaV23(),
                    BrazilXmlPolicySpec.GetAdrCompletaV24(),
                    BrazilXmlPolicySpec.GetAdrCompletaV25(),
                };
            } else {
                throw new NotSupportedException($"Unsupported signature policy: {policyId}");
            }
            trustArbitrator ??= await trustArbitratorProvider.CreateFromPolicyAsync(policy);
            // Each spec's own arbitrators are cleared and replaced by the single resolved one, so
            // validation trusts only that arbitrator.
            specs.ForEach(s => {
                s.ClearTrustArbitrators();
                s.AddTrustArbitrator(trustArbitrator);
            });
            // Unknown revocation status is downgraded to a warning on every spec, so it no longer
            // fails validation on its own.
            if (ignoreRevocationStatusUnknown) {
                specs.ForEach(s => {
                    s.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
                });
            }
            return specs;
        }

        /// <summary>
        /// The opaque state passed between PrepareAsync and CompleteAsync. Its JSON is the whole
        /// contract between the two calls.
        /// </summary>
        private class XadesSignatureState {

            /// <summary>
            /// The short "td" key keeps the state string small. Renaming it would stop states
            /// already issued from deserializing their blob id.
            /// </summary>
            [JsonProperty("td")]
            public Guid TransferDataBlobId { get; set; }

            public string Serialize() {
                return JsonConvert.SerializeObject(this);
            }

            public static XadesSignatureState Deserialize(string s) {
                return JsonConvert.DeserializeObject<XadesSignatureState>(s);
            }
        }
    }
}
