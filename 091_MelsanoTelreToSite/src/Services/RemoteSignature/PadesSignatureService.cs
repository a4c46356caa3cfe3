/*
 * Produces PAdES signatures on PDF files in two remote steps, and opens or validates existing
 * PAdES signatures. PrepareAsync builds a PadesSigner from the file to sign and asks it for the
 * data to sign plus transfer data. The transfer data goes into blob storage under a new GUID, and
 * that GUID travels back to the caller as a small JSON state string. CompleteAsync rebuilds the
 * signer from the same parameters and file, loads the transfer data by that GUID, applies the
 * externally computed signature and writes the signed PDF. OpenAsync reads the signers of a PDF
 * and, when options are given, validates them against policies built from those options.
 */
using System.Linq;
using System.Threading;
using Melsano.TelreTo.Api;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services.RemoteSignature {
	public class PadesSignatureService : ISignatureService {
		/// <summary>
		/// Collaborators supplied through the constructor; the shown code assigns them only there.
		/// </summary>
		private SignatureSubjectResolver signatureSubjectResolver;
		private BlobStorage blobStorage;
		private IPdfMarkingService pdfMarkingService;
		private TimestampService timestampService;
		private IOptions<AppGeneralConfig> appGeneralConfig;
		private ModelConverter modelConverter;
		private PkiModelConverter pkiModelConverter;
		private TrustArbitratorProvider trustArbitratorProvider;
		private DateTimeService dateTimeService;
		private TransactionLimitingService transactionLimitingService;
		private TempFileProvider tempFileProvider;

		public PadesSignatureService(SignatureSubjectResolver signatureSubjectResolver, BlobStorage blobStorage, IPdfMarkingService pdfMarkingService, TimestampService timestampService, IOptions<AppGeneralConfig> appGeneralConfig, ModelConverter modelConverter, PkiModelConverter pkiModelConverter, TrustArbitratorProvider trustArbitratorProvider, DateTimeService dateTimeService, TransactionLimitingService transactionLimitingService, TempFileProvider tempFileProvider) {
			this.signatureSubjectResolver = signatureSubjectResolver;
			this.blobStorage = blobStorage;
			this.pdfMarkingService = pdfMarkingService;
			this.timestampService = timestampService;
			this.appGeneralConfig = appGeneralConfig;
			this.modelConverter = modelConverter;
			this.pkiModelConverter = pkiModelConverter;
			this.trustArbitratorProvider = trustArbitratorProvider;
			this.dateTimeService = dateTimeService;
			this.transactionLimitingService = transactionLimitingService;
			this.tempFileProvider = tempFileProvider;
		}

		/// <summary>
		/// Matches the data-file OpenAsync overload, which throws NotSupportedException.
		/// </summary>
		public bool CanOpenDataFile { get { return false; } }

		/// <summary>
		/// Matches ExtractEncapsulatedContent, which throws NotSupportedException.
		/// </summary>
		public bool CanExtractEncapsulatedContent { get { return false; } }

		public async Task<RemoteSignatureParametersAndState> PrepareAsync(SignatureParameters parameters, CancellationToken ct) {
			try {
	            // Cancellation is checked only here and once more before the blob write; the token
	            // is not passed to any awaited call.
	            ct.ThrowIfCancellationRequested();

				RemoteSignatureParameters toSign;
				byte[] transferData;
				// The source stream is disposed as soon as GetToSign returns, so everything the
				// signer needs from it must be read by then.
				using (System.IO.Stream toSignFileStream = await openToSignFileAsync(parameters)) {
					var signer = await getSignerAsync(toSignFileStream, parameters);
					// The attribute certificate is added only when one is supplied, and before
					// GetToSign runs.
					if (parameters.AttributeCertificate != null) {
						signer.AddAttributeCertificate(parameters.AttributeCertificate);
					}
					// Returns the parameters the remote party must sign, and outputs transfer data
					// that CompleteAsync needs back to finish the same signature.
					toSign = signer.GetToSign(out transferData);
				}

	            ct.ThrowIfCancellationRequested();

	            // A fresh GUID for each preparation; the state string carrying it is the only link
	            // between this call and CompleteAsync.
	            var transferDataBlobId = Guid.NewGuid();

	            await blobStorage.PutAsync(BlobStorageFolders.TransferDatas, transferDataBlobId, transferData);

				var state = new PadesSignatureState {
					TransferDataBlobId = transferDataBlobId
				};
				// The state serializes to JSON of the form {"td":"<guid>"} through the short
				// property name on PadesSignatureState.
				return new RemoteSignatureParametersAndState(toSign, state.Serialize());

			} catch (Melsano.Pki.ValidationException validationEx) {
				throw new Site.CertificateValidationException(parameters.Certificate, validationEx.ValidationResults, validationEx);
			} catch (Melsano.Pki.InvalidPdfException ipdfEx) {
				throw new Classes.ApiException(ErrorCodesV2.InvalidPdf, "The supplied PDF file is invalid", ipdfEx);
			} catch (Melsano.Pki.PasswordProtectedPdfException ppdfEx) {
				throw new Classes.ApiException(ErrorCodesV2.PasswordProtectedPdf, "The supplied PDF is password-protected", ppdfEx);
			}
		}

		public async Task CompleteAsync(SignatureParameters parameters, string state, byte[] signature, System.IO.Stream outStream) {
			try {
				// The state string must be one returned by PrepareAsync, otherwise no matching
				// transfer-data blob id is available.
				var stateObj = PadesSignatureState.Deserialize(state);

				using (System.IO.Stream toSignFileStream = await openToSignFileAsync(parameters)) {
                    // Loads the transfer data stored by PrepareAsync under the GUID carried in the
                    // state.
                    var transferData = await blobStorage.GetAsync(BlobStorageFolders.TransferDatas, stateObj.TransferDataBlobId);

					// The signer is rebuilt from scratch, so marks, visual representation, policy,
					// transaction-limit check and timestamp requester are all applied again here.
					// The result lines up with the prepared data only if parameters and source
					// file are the same as in PrepareAsync.
					var padesSigner = await getSignerAsync(toSignFileStream, parameters);

                    // The precomputed signature and transfer data must be set before
                    // ComputeSignature, which assembles the final PAdES output from them.
                    padesSigner.SetPreComputedSignature(signature, transferData);

					padesSigner.ComputeSignature();

					// Writes the whole signed PDF; outStream is left open for the caller.
					await outStream.WriteAsync(padesSigner.GetPadesSignature());
				}
			} catch (Melsano.Pki.ValidationException validationEx) {
				throw new Site.CertificateValidationException(parameters.Certificate, validationEx.ValidationResults, validationEx);
			} catch (Melsano.Pki.InvalidPdfException ipdfEx) {
				throw new Classes.ApiException(ErrorCodesV2.InvalidPdf, "The supplied PDF file is invalid", ipdfEx);
			} catch (Melsano.Pki.PasswordProtectedPdfException ppdfEx) {
				throw new Classes.ApiException(ErrorCodesV2.PasswordProtectedPdf, "The supplied PDF is password-protected", ppdfEx);
			}
		}

		/// <summary>
		/// Archival extension is not available for this signature type; any call throws.
		/// </summary>
		public Task<ExtendArchivalSignatureResult> ExtendArchivalAsync(SignatureSubject subject, SubscriptionTrustArbitrator trustArbitrator, int minDaysToExtend) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// If the subject is a document that already carries a signature, its last signed version
		/// is opened from SignedFiles, so a new signature is added to the latest signed PDF.
		/// Otherwise the resolver opens the original file. The caller owns and disposes the
		/// returned stream.
		/// </summary>
		private async Task<System.IO.Stream> openToSignFileAsync(SignatureParameters parameters) {
			var subject = parameters.Subject;

			return subject.IsDocumentOrSignature && subject.DocumentOrSignatureDocument.IsSigned
				? await blobStorage.OpenReadAsync(BlobStorageFolders.SignedFiles, subject.DocumentOrSignatureDocument.LastSignatureId.Value)
				: await signatureSubjectResolver.OpenReadToSignFileAsync(subject);
		}

		private async Task<PadesSigner> getSignerAsync(System.IO.Stream pdfStream, SignatureParameters parameters) {
			// The policy is resolved before the PDF is touched, so an unsupported policy or a
			// missing security context fails early.
			var policy = await getSignaturePolicyAsync(parameters.Policy, parameters.TrustArbitrator, parameters.Options.IgnoreRevocationStatusUnknown);
			var signer = new PadesSigner();
			signer.SetSigningCertificate(parameters.Certificate);
			var pdfOptions = parameters.Options.Pdf;
			// Marks are applied only when the Pdf options exist and hold at least one mark; a null
			// Pdf options object skips every PDF-specific setting below.
			if (pdfOptions?.Marks?.Any() ?? false) {
				// The marked copy is written to a temporary file, and the signer receives that
				// file's stream instead of the original.
				using (var tempFile = tempFileProvider.Create()) {
					var marker = new PdfMarker();
					var pdfContext = PdfContext.Create(pdfStream);
					// Mark page numbers are checked against the opened PDF before the marks are
					// converted and applied.
					Classes.Util.ValidateMarksPages(pdfOptions.Marks, pdfContext);
					var marks = await pkiModelConverter.ToPkiAsync(pdfOptions.Marks, new PdfCoordinatesSystem(parameters.Options.Pdf), parameters.Certificate);
					marks.ForEach(marker.AddMark);
					// BypassMarksIfSigned is passed through to the marking service, which decides
					// how marks are handled on an already signed PDF.
					pdfMarkingService.ApplyMarks(marker, pdfContext, tempFile, pdfOptions.BypassMarksIfSigned);
					signer.SetPdfToSign(tempFile.Stream);
				}
			} else {
				signer.SetPdfToSign(pdfStream);
			}
			if (pdfOptions?.VisualRepresentation != null) {
				// Date and time in the visual representation use the format options for the
				// current request.
				var dateTimeFormatOptions = await dateTimeService.GetDateTimeFormatOptionsForRequestAsync();
				signer.SetVisualRepresentation(await pkiModelConverter.ToPkiAsync(parameters.Options.Pdf.VisualRepresentation, parameters.Options.Pdf, parameters.Certificate, dateTimeFormatOptions));
			}
			// A reason made only of whitespace is treated as absent and not set.
			if (!string.IsNullOrWhiteSpace(pdfOptions?.Reason)) {
				signer.SetReason(pdfOptions.Reason);
			}
			if (!string.IsNullOrWhiteSpace(pdfOptions?.CustomSignatureFieldName)) {
				signer.SetCustomSignatureFieldName(pdfOptions.CustomSignatureFieldName);
			}
			if (pdfOptions?.CertificationLevel != null) {
				signer.SetCertificationLevel(pkiModelConverter.ConvertEnum<Melsano.Pki.Pades.PadesCertificationLevel>(pdfOptions.CertificationLevel));
			}
			signer.SetPolicy(policy.Item1);
			// A timestamp tier is returned only for policies that require timestamping. In that
			// case the transaction limit is checked first, and a reached limit stops the flow
			// before any timestamp requester is set.
			if (policy.Item2 != null) {
				await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.PadesSignatureWithRevocationInfo);
				signer.SetTimestampRequester(await timestampService.GetTimestampRequesterAsync(policy.Item2.Value));
			}
			return signer;
		}

		public async Task<OpenSignatureResult> OpenAsync(System.IO.Stream stream, SignatureValidationOptions validationOptions) {
            // When validationOptions is null, signers are only read and converted with no
            // validation results.
            PadesSignature signatureObj = PadesSignature.Open(stream);
		    var result = new OpenSignatureResult();
		    if (validationOptions == null) {
		        result.Signers = signatureObj.Signers.ConvertAll(s => toModel(s, null));
		    } else {
                // Makes the rest of the method continue asynchronously, so validation does not run
                // inside the caller's synchronous call.
                await Task.Yield();

                var validationPolicy = await getValidationPoliciesAsync(validationOptions);
		        // At most MaxSignaturesToValidate signatures are validated; signers without an
		        // entry in the results get null through TryGetValue.
		        var validationResults = signatureObj.ValidateSignatures(validationPolicy, validationOptions.TrustUncertifiedSigningTime, validationOptions.MaxSignaturesToValidate);
		        result.Signers = signatureObj.Signers.ConvertAll(s => toModel(s, validationResults.TryGetValue(s, out var vr) ? vr : null));
		    }

            return result;
        }

	    private SignerModel toModel(PadesSignerInfo padesSigner, ValidationResults vr) {
            var result = new SignerModel();
            modelConverter.FillModel(result, padesSigner.Signer, vr);
            // SigningTime is copied only when the signer has one; otherwise the model keeps its
            // default.
            if (padesSigner.SigningTime != null) {
                result.SigningTime = padesSigner.SigningTime.Value;
            }
            result.IsDocumentTimestamp = padesSigner.IsTsp;
            result.SignatureFieldName = padesSigner.SignatureFieldName;
            // LTV presence is reported from whether the signer has VRI data.
            result.HasLtv = padesSigner.HasVri;
            // A standard trust anchor is detected only for validated signers, and a default Date
            // is passed as null.
            if (vr != null) {
                result.StandardTrustAnchor = trustArbitratorProvider.DetectStandardTrustAnchor(padesSigner.Signer.SigningCertificate, result.Date == default ? null : result.Date);
            }

            return result;
	    }

		public Task<OpenSignatureResult> OpenAsync(System.IO.Stream stream, System.IO.Stream dataFileStream, SignatureValidationOptions validationOptions) {
			throw new NotSupportedException();
		}

		public Task<OpenSignatureResult> OpenAsync(System.IO.Stream stream, IEnumerable<DigestAlgorithmAndValue> dataHashes, SignatureValidationOptions validationOptions) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Maps a signing policy to a policy mapper and an optional timestamp tier. For example,
		/// AdobeReader yields basic PAdES with attribute and algorithm checks relaxed, LTV off and
		/// the Adobe subfilter, and requires a caller-supplied trust arbitrator. PkiBrazil AdrTempo
		/// marks timestamping as required, so a tier is returned.
		/// </summary>
		private async Task<(IPadesPolicyMapper policy, Guid? timestampTier)> getSignaturePolicyAsync(SignaturePolicy policy, SubscriptionTrustArbitrator trustArbitrator, bool ignoreRevocationStatusUnknown) {
			// The type check runs only for a non-null policy; a null policy falls through to the
			// configured default.
			policy?.EnsureIsOfType(SignatureTypes.Pades);
			var policyId = policy?.Id;
			var timestampingRequired = false;
			var fillSignatureTimestampPolicy = false;
			IPadesPolicyMapper policyMapper;
			bool isOverrideTrustArbitrator;
			Guid? timestampTier;
			if (policyId == null) {
				// no explicit policy, use the default for this service
				switch (this.appGeneralConfig.Value.DefaultSignaturePolicy) {
					case SignaturePolicies.Basic:
						policyMapper = this.appGeneralConfig.Value.UseBrazilianPdfSigningPolicies
							? PadesPoliciesForGeneration.GetPkiBrazilAdrBasica()
							: PadesPoliciesForGeneration.GetPadesBasic();
						break;
					case SignaturePolicies.WithTime:
						policyMapper = this.appGeneralConfig.Value.UseBrazilianPdfSigningPolicies
							? PadesPoliciesForGeneration.GetPkiBrazilAdrTempo()
							: PadesPoliciesForGeneration.GetPadesT();
						break;
					default:
						throw new NotSupportedException($"Signature policy not supported: {this.appGeneralConfig.Value.DefaultSignaturePolicy}");
				}
				// For the configured default, a timestamp is required only when the default is
				// WithTime.
				timestampingRequired = this.appGeneralConfig.Value.DefaultSignaturePolicy == SignaturePolicies.WithTime;
				isOverrideTrustArbitrator = false;
			} else if (policyId == StandardPadesSignaturePolicies.Basic) {
				// The spec is built lazily with no trust arbitrator; the outer wrapper at the end
				// supplies it through OverrideTrustArbitrator.
				policyMapper = new PadesPolicyWrapper(() => PadesPolicySpec.GetBasic(null));
				fillSignatureTimestampPolicy = true;
				isOverrideTrustArbitrator = true;
			} else if (policyId == StandardPadesSignaturePolicies.BasicWithoutLtv) {
				policyMapper = new PadesPolicyWrapper(PadesPoliciesForGeneration.GetPadesBasic()) {
					EnableLtv = false,
				};
				fillSignatureTimestampPolicy = true;
				isOverrideTrustArbitrator = true;
			} else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrBasica) {
				policyMapper = PadesPoliciesForGeneration.GetPkiBrazilAdrBasica();
				isOverrideTrustArbitrator = false;
			} else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrTempo) {
				policyMapper = PadesPoliciesForGeneration.GetPkiBrazilAdrTempo();
				isOverrideTrustArbitrator = false;
				timestampingRequired = true;
			} else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.BasicWithPkiBrazilCerts) {
				policyMapper = PadesPoliciesForGeneration.GetPadesBasic(TrustArbitrators.PkiBrazil);
				fillSignatureTimestampPolicy = true;
				isOverrideTrustArbitrator = false;
			} else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.PadesTWithPkiBrazilCerts) {
				policyMapper = PadesPoliciesForGeneration.GetPadesT(TrustArbitrators.PkiBrazil);
				timestampingRequired = true;
				isOverrideTrustArbitrator = false;
			} else if (policyId == StandardPadesSignaturePolicies.AdobeReader) {
				policyMapper = new PadesPolicyWrapper(PadesPoliciesForGeneration.GetPadesBasic()) {
					IgnoreRequiredAttributesMissing = true,
					IgnoreUnknownAttributesPresent = true,
					IgnoreForbiddenAttributesPresent = true,
					TrustAllAlgorithms = true,
					UseAdobeSubFilter = true,
					EnableLtv = false,
				};
				fillSignatureTimestampPolicy = true;
				isOverrideTrustArbitrator = true;
			} else {
				throw new NotSupportedException($"Unsupported signature policy: {policyId}");
			}
			// Policies that override the trust arbitrator need one from the caller; policy is
			// non-null here because these branches are reached only with a non-null id.
			if (isOverrideTrustArbitrator && trustArbitrator == null) {
				throw new Classes.ApiException(ErrorCodesV2.SecurityContextNotFound, $"The signature policy {policy.Id} requires a security context");
			}
			// When the caller gives no arbitrator, one is created from the policy.
			trustArbitrator = trustArbitrator ?? await this.trustArbitratorProvider.CreateFromPolicyAsync(policy);
			// The tier is looked up only when timestamping is required; otherwise it stays null
			// and getSignerAsync sets no timestamp requester.
			timestampTier = timestampingRequired ? this.trustArbitratorProvider.GetTimestampTier(trustArbitrator) : null;
			// Every branch is wrapped once more so arbitrator, signature-timestamp filling and
			// revocation handling are applied the same way to all policies.
			return (new PadesPolicyWrapper(policyMapper) {
				OverrideTrustArbitrator = trustArbitrator,
				FillSignatureTimestampPolicy = fillSignatureTimestampPolicy,
				IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown,
			}, timestampTier);
		}

		public void ExtractEncapsulatedContent(System.IO.Stream stream, System.IO.Stream outStream) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Builds the validation catalog from explicit policies plus a default. With no
		/// DefaultSignaturePolicy and no explicit policies, basic PAdES with the options'
		/// arbitrator is the default. With explicit policies but no default, the default stays
		/// null.
		/// </summary>
		private async Task<IPadesPolicyMapperBySignerInfo> getValidationPoliciesAsync(SignatureValidationOptions options) {
			var explicitPolicies = new List<PadesPolicySpec>();
			if (options.AcceptableExplicitPolicies != null) {
				foreach (var policy in options.AcceptableExplicitPolicies) {
					var policies = await getAcceptablePoliciesAsync(policy, options.TrustArbitrator, options.IgnoreRevocationStatusUnknown);
					explicitPolicies.AddRange(policies);
				}
			}
			IPadesPolicyMapper defaultPolicy = null;
			if (options.DefaultSignaturePolicy != null) {
				(defaultPolicy, _) = await getSignaturePolicyAsync(options.DefaultSignaturePolicy, options.TrustArbitrator, options.IgnoreRevocationStatusUnknown);
			} else if (explicitPolicies.Count == 0) {
				defaultPolicy = new PadesPolicyWrapper(() => PadesPolicySpec.GetBasic(options.TrustArbitrator)) {
					IgnoreRevocationStatusUnknown = options.IgnoreRevocationStatusUnknown,
				};
			}
			return new PadesPolicyCatalog(explicitPolicies, defaultPolicy);
		}

        private async Task<List<PadesPolicySpec>> getAcceptablePoliciesAsync(SignaturePolicy policy, SubscriptionTrustArbitrator trustArbitrator, bool ignoreRevocationStatusUnknown) {
            var policyId = policy.Id;
            // These implicit policies are rejected with a parameter error. Any other unknown id,
            // including BasicWithoutLtv, instead reaches the NotSupportedException below.
            if (policyId == StandardPadesSignaturePolicies.Basic
                || policyId == StandardPadesSignaturePolicies.PkiBrazil.BasicWithPkiBrazilCerts
                || policyId == StandardPadesSignaturePolicies.PkiBrazil.PadesTWithPkiBrazilCerts
                || policyId == StandardPadesSignaturePolicies.AdobeReader) {
                throw new Classes.ApiException(ErrorCodesV2.InvalidParameterData, $"The signature policy {policyId} cannot be used as one of the {nameof(SignatureValidationOptions.AcceptableExplicitPolicies)} because it is an implicit policy");
            }
            List<PadesPolicySpec> specs;
            if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrBasica) {
                // Each ADR policy expands to four accepted specs, versions 1.0 to 1.3, so
                // signatures under any of them validate.
                specs = new List<PadesPolicySpec>() {
                    PadesPolicySpec.PkiBrazil.GetAdrBasicaV10(),
                    PadesPolicySpec.PkiBrazil.GetAdrBasicaV11(),
                    PadesPolicySpec.PkiBrazil.GetAdrBasicaV12(),
                    PadesPolicySpec.PkiBrazil.GetAdrBasicaV13()
                };
            } else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrTempo) {
                specs = new List<PadesPolicySpec>() {
                    PadesPolicySpec.PkiBrazil.GetAdrTempoV10(),
                    PadesPolicySpec.PkiBrazil.GetAdrTempoV11(),
                    PadesPolicySpec.PkiBrazil.GetAdrTempoV12(),
                    PadesPolicySpec.PkiBrazil.GetAdrTempoV13()
                };
            } else {
                throw new NotSupportedException($"Unsupported signature policy: {policyId}");
            }
            trustArbitrator = trustArbitrator ?? await this.trustArbitratorProvider.CreateFromPolicyAsync(policy);
            // Each spec's existing arbitrators are cleared and replaced by the one arbitrator
            // resolved above.
            specs.ForEach(s => {
                s.ClearTrustArbitrators(true);
                s.AddTrustArbitrator(trustArbitrator, true);
            });
            if (ignoreRevocationStatusUnknown) {
                // A certificate revocation status that cannot be determined is downgraded to a
                // warning instead of causing validation to fail.
                specs.ForEach(s => {
                    s.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
                });
            }
            return specs;
        }

        /// <summary>
        /// Small JSON state passed to the caller between PrepareAsync and CompleteAsync; only the
        /// transfer-data blob id is kept, under the short key "td".
        /// </summary>
        class PadesSignatureState {
			[JsonProperty("td")]
            public Guid TransferDataBlobId { get; set; }

			public string Serialize() {
				return JsonConvert.SerializeObject(this);
			}

			public static PadesSignatureState Deserialize(string s) {
				return JsonConvert.DeserializeObject<PadesSignatureState>(s);
			}
		}
	}
}
