/*
 * Opens an uploaded signature file, turns it into a response model, can validate each signer, and
 * records a transaction and a success event. The generic base class runs the whole process in
 * OpenAsync and calls abstract hooks, which the XML subclass implements. When stamping is enabled,
 * it looks up stamps by the SHA-512 hash of each signature value. A matched stamp that holds
 * stamped CRLs and certificates gives a validation context with fixed stores and a fixed reference
 * date. Any failure is recorded as an exception event and rethrown.
 */
using Melsano.BStamper.Api;
using Melsano.BStamper.Api.Transactions;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Site.BStamper;
using Melsano.TelreTo.Site.Classes.Digest;
using Melsano.TelreTo.Site.Classes.Pdf;
using Melsano.TelreTo.Site.Classes.Pdf.Model;
using Microsoft.AspNet.Identity.EntityFramework;
using Org.BouncyCastle.Crypto.Digests;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;

namespace Melsano.TelreTo.Site.Classes.SignatureExplorers {
	/// <summary>
	/// The type parameters link the parsed container (TSignature), its individual signers
	/// (TSignerInfo) and the policy mapper. OpenAsync drives the hooks declared below in a fixed
	/// order: open, get stamps, build the model, validate, then post-process.
	/// </summary>
	public abstract class SignatureExplorer<TRequest, TResponse, TSignature, TSignerInfo, TPolicyMapper>
		where TRequest : OpenSignatureRequestModel
		where TResponse : SignatureModel
		where TPolicyMapper : ITelreToPolicyMapper
	{

		protected abstract string SignatureTypeName { get; }
		/// <summary>
		/// The stream is disposed when OpenAsync leaves its using block after PostProcessAsync, so
		/// the returned object must not read from it after that.
		/// </summary>
		protected abstract TSignature OpenSignature(Stream stream, TRequest request);
		/// <summary>
		/// The stamps passed in belong to the whole container and are empty when stamping is
		/// disabled or the lookup failed.
		/// </summary>
		protected abstract TResponse GetModel(TSignature signature, IEnumerable<SignatureStampInfo> bStamps);
		protected abstract PKCertificate GetSignerCertificate(TSignerInfo signer);
		protected abstract IEnumerable<CadesTimestamp> GetSignerTimestamps(TSignerInfo signer);

		/// <summary>
		/// Order matters: OpenAsync passes each signer's position in this sequence as the index to
		/// SetValidationResult.
		/// </summary>
		protected abstract IEnumerable<TSignerInfo> GetSigners(TSignature signature);
		protected abstract TPolicyMapper CreatePolicyMapper();
		/// <summary>
		/// The context overload is used when a stamp supplied stores and a reference date; the date
		/// overload is used in every other case.
		/// </summary>
		protected abstract ValidationResults ValidateSigner(TSignature signature, TSignerInfo signer, TPolicyMapper policyMapper, ValidationContext validationContext);
		protected abstract ValidationResults ValidateSigner(TSignature signature, TSignerInfo signer, TPolicyMapper policyMapper, DateTimeOffset? dateReference);
		protected abstract void SetValidationResult(TResponse response, int index, ValidationResultsModel vr);
		protected abstract SignerValidationResults GetSignerAuditPackageModel(TSignerInfo signer, ValidationResults vr);
	
		/// <summary>
		/// Each hash must use an algorithm that mapAlgorithm accepts. Each per-signer value must
		/// equal the matching entry here, or the signer can't be paired with its stamp.
		/// </summary>
		protected abstract IEnumerable<DigestAlgorithmAndValueModel> GetSignatureHashes(TSignature signature);
		protected abstract DigestAlgorithmAndValueModel GetSignatureHash(TSignerInfo signerInfo);

		protected abstract DateTimeOffset? GetSigningTime(TSignerInfo signerInfo);

		/// <summary>
		/// These receive the hashes recorded in the stamp and return the matching CRLs or
		/// certificates from the signature, for example through FilterBStamped. A null or empty
		/// result means no stamp context.
		/// </summary>
		protected abstract IEnumerable<Crl> GetBStampCrls(TSignature signature, IEnumerable<HashModel> crlHashes);
		protected abstract IEnumerable<PKCertificate> GetBStampCertificates(TSignature signature, IEnumerable<HashModel> crlHashes);

		protected AppRequestContext RequestContext { get; private set; }
		
		protected ApplicationDbContext DbContext => RequestContext.DbContext;
		
		public SignatureExplorer(AppRequestContext requestContext) {
			this.RequestContext = requestContext;
		}

		/// <summary>
		/// Runs after validation and while the file stream is still open, so overrides see the
		/// filled response; the default does nothing.
		/// </summary>
		protected virtual Task PostProcessAsync(TRequest request, TResponse response, TSignature signature) => Task.FromResult(0);
	
	
		public async Task<TResponse> OpenAsync(TRequest request) {
			try {
				logger.Trace("Started open signature process");
				var user = await this.RequestContext.GetApplicationUserAsync();
				
				// When this is off, bStamps stays empty and every signer is validated without a
				// stamp context.
				var isBStamperEnabled = DbContext.Settings.IsBStamperEnabled;

				BStamperClient bStamperClient = null;
				bool genAuditPackage = false;

				var bStamps = new List<SignatureStampInfo>();
				List<HashModel> fileHashesForBstamper = new List<HashModel>();

				List<SignerValidationResults> auditPackageValidationResults = null;
			
				TResponse response;

				string transactionDetails;

				using (var stream = await getFileStreamAsync(request.File)) {
					logger.Trace("Opening signature");
					var sig = OpenSignature(stream, request);

					if (isBStamperEnabled) {
						logger.Trace("Recovering B-Stamp");
						// Lookup failures, including an unsupported hash algorithm, are logged and
						// swallowed so inspection goes on; bStamps then stays the empty list.
						try {
							bStamperClient = Util.GetBStamperClient(DbContext);
							var hashes = this.GetSignatureHashes(sig);
							fileHashesForBstamper = hashes.Select(s => new HashModel { Digest = s.Value, Algorithm = mapAlgorithm(s.Algorithm) }).ToList();
							bStamps = (await bStamperClient.GetSignaturesAsync(fileHashesForBstamper)).ToList();
						} catch (Exception ex) {
							logger.Error(ex, "Error recovering B-Stamp");
						}
					}

					logger.Trace("Converting signature to model");
					// The model is built before validation because SetValidationResult writes into
					// it by index.
					response = this.GetModel(sig, bStamps);

					// This enumerates the signers and reads each signing certificate's subject
					// display name.
					transactionDetails = this.getTransactionDetails(sig);

					if (request.Validate) {
						logger.Trace("Initializing validation");
					
						var policyMapper = await getPolicyMapperAsync(request);

						if (genAuditPackage) {
							auditPackageValidationResults = new List<SignerValidationResults>();
						}
						// i counts signers in GetSigners order and is the index into the response.
						var i = 0;
						foreach (var signerInfo in this.GetSigners(sig)) {

							logger.Trace($"Validating signer #{i}");
							
							var hash = this.GetSignatureHash(signerInfo);
							
							var hashModel = new HashModel {
								Algorithm = mapAlgorithm(hash.Algorithm),
								Digest = hash.Value
							};

							// Compares hex strings of the recorded and computed hashes; with
							// several matches the first one wins, and with none bStamp is null.
							var bStamp = bStamps.FirstOrDefault(s => s.SignatureHash.HexValue == hashModel.HexValue);
						
							var validationContext = getValidationContext(bStamp, sig);

							DateTimeOffset? timeReference = null;

							// The signer's own claimed signing time is used only when no stamp
							// context exists and the caller opted in. Otherwise timeReference
							// stays null, and GetSigningTime may itself return null.
							if (validationContext == null && request.TrustUncertifiedSigningTime) {
								timeReference = this.GetSigningTime(signerInfo);
							}

							ValidationResults vr;
							try {
								vr = validationContext != null
									? this.ValidateSigner(sig, signerInfo, policyMapper, validationContext)
									: this.ValidateSigner(sig, signerInfo, policyMapper, timeReference);
							
								// This check runs whenever a stamp matched, even without a
								// context. Every certificate used in validation must hash, with
								// the algorithm of some certificate entry in the stamp, to that
								// entry's digest. One unmatched certificate adds a single
								// CertificatesNotFoundInBlockchain error.
								if (bStamp != null && !vr.GetValidatedCertificates().TrueForAll(c => bStamp.Certificates.Any(h => c.EncodedValue.CalculateHash(h.Hash.Algorithm.MapFromBStamper()).SequenceEqual(h.Hash.Digest)))) {
									vr.AddError(new Pki.ValidationItem(Pki.ValidationItemTypes.CertificatesNotFoundInBlockchain, "Certificates not found in blockchain"));
								}

							} catch (MissingDataDigestException ex) {
								throw new TelreToException(ErrorCodes.ValidationExceptionMissingDataDigest, $"A {ex.DigestAlgorithm.Name} digest of the signed data is needed but was not given", ex);
							}
						
							this.SetValidationResult(response, i, vr.ToModel());
							if (genAuditPackage) {
								auditPackageValidationResults.Add(GetSignerAuditPackageModel(signerInfo, vr));
							}
						
							i++;
						}
					}

					logger.Trace("Post-processing");
					await this.PostProcessAsync(request, response, sig);
					logger.Trace("Post-processing done");
				}

				logger.Trace("Registering transaction and event");
				// These are recorded only after the stream is closed and all signers are
				// validated; the last argument records whether validation was asked for, as "1" or
				// "0".
				ApiTransaction.Insert(DbContext, user, TransactionTypes.OpenSignature, true, transactionDetails, request.Validate ? "1" : "0");
				Event.InsertSuccess(DbContext, user.Id, Operations.OpenSignature, RequestContext.ClientLibHeader, "{0} signature inspection completed - SecurityContextId: {1}, DefaultSignaturePolicyId: {2}", SignatureTypeName, request.SecurityContextId, request.DefaultSignaturePolicyId);
				
				logger.Trace("Saving changes");
				await DbContext.SaveChangesAsync();

				logger.Trace("Completed open signature process");
				return response;
			} catch (Exception ex) {
				// When an exception occurs, the SaveChangesAsync above is never reached by this
				// method, so the queued transaction and success event are not saved here; the
				// exception event is recorded and the original exception rethrown.
				await Event.InsertDirectExceptionAsync(RequestContext.UserId, Operations.OpenSignature, RequestContext.ClientLibHeader, ex);
				throw;
			}
		}

		private HashModel getHashModel(byte[] value) {
			return new HashModel {
				Digest = DigestAlgorithm.SHA512.ComputeHash(value),
				Algorithm = Melsano.BStamper.Api.DigestAlgorithms.SHA512
			};
		}

		/// <summary>
		/// Example: signers named A and B give "XML signature inspection; Signers: A, B". With no
		/// signers, string.Join returns an empty string and the "No signers" text is used.
		/// </summary>
		private string getTransactionDetails(TSignature signature) {
			var signerNames = string.Join(", ", this.GetSigners(signature).Select(s => this.GetSignerCertificate(s).SubjectDisplayName));
			if (string.IsNullOrEmpty(signerNames))
				return $"{SignatureTypeName} signature inspection; No signers";
			else
				return $"{SignatureTypeName} signature inspection; Signers: {signerNames}";
		}

		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Only SHA-512 is accepted, and any other value throws ArgumentException. During the
		/// per-signer matching in OpenAsync this aborts the whole call.
		/// </summary>
		private Melsano.BStamper.Api.DigestAlgorithms mapAlgorithm(TelreTo.Api.DigestAlgorithms alg) {
			switch (alg) {
				case TelreTo.Api.DigestAlgorithms.SHA512:
					return Melsano.BStamper.Api.DigestAlgorithms.SHA512;
				default:
					throw new ArgumentException("This algorithm is not supported");
			}
		}

		private static readonly TimeSpan AuditPackageKeepAlive = TimeSpan.FromHours(1);

		private async Task<IDictionary<TelreTo.Api.DigestAlgorithms, byte[]>> getFileDigestsForBStamperAsync(TelreTo.Api.File.FileModel file) {
			logger.Trace("Computing file digests");
			var buffer = new byte[256 * 1024];
			
			var sha2 = SHA256.Create();
			var sha3 = new BouncyCastleCryptoTransform(new Sha3Digest(256));

			using (var fileStream = await this.getFileStreamAsync(file))
			using (var sha2Stream = new CryptoStream(fileStream, sha2, CryptoStreamMode.Read))
			using (var sha3Stream = new CryptoStream(sha2Stream, sha3, CryptoStreamMode.Read)) {
				int numRead;
				do {
					numRead = await sha3Stream.ReadAsync(buffer, 0, buffer.Length);
				} while (numRead > 0);
			}

			logger.Trace("Finished computing file digests");

			return new Dictionary<TelreTo.Api.DigestAlgorithms, byte[]> {
				{ TelreTo.Api.DigestAlgorithms.SHA256, sha2.Hash },
				{ TelreTo.Api.DigestAlgorithms.SHA3_256, sha3.Hash }
			};
		}

		private async Task<Stream> getFileStreamAsync(TelreTo.Api.File.FileModel file) {
			var stream = await Util.GetFileStreamAsync(file, DbContext);
			return stream;
		}

		/// <summary>
		/// A security context, when an id is given and it is found for the user, yields one trust
		/// arbitrator shared by the default and explicit policies. A null id or a context that
		/// isn't found leaves the arbitrator null.
		/// </summary>
		private async Task<TPolicyMapper> getPolicyMapperAsync(OpenSignatureRequestModel request) {
			var mapper = this.CreatePolicyMapper();

			ITrustArbitrator trustArbitrator = null;

			if (request.SecurityContextId != null) {
				var securityContext = await DbContext.GetSecurityContextAsync(request.SecurityContextId.Value, this.RequestContext.UserId);
				var caStore = DbContext.GetCAStore(this.RequestContext.UserId);
				trustArbitrator = securityContext?.GetTrustArbitrator(caStore);
			}
			// IgnoreRevocationStatusUnknown counts as false when unset. With neither a default id
			// nor an explicit list, the mapper is returned as CreatePolicyMapper built it.
			if (request.DefaultSignaturePolicyId != null) {
				var policyDb = await DbContext.GetSignaturePolicyAsync(request.DefaultSignaturePolicyId.Value);
				mapper.SetDefaultPolicy(policyDb, trustArbitrator, new PolicyOptions {
					IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown ?? false
				});
			}
			if (request.AcceptableExplicitPolicies != null) {
				var policies = new List<SignaturePolicy>();
				// Policies are loaded one at a time in request order.
				foreach (var policyId in request.AcceptableExplicitPolicies) {
					policies.Add(await DbContext.GetSignaturePolicyAsync(policyId));
				}
				mapper.SetExplicitPolicies(policies, trustArbitrator, new PolicyOptions {
					IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown ?? false
				});
			}
			return mapper;
		}

		/// <summary>
		/// Returns null, meaning validation without a stamp, when there is no stamp, when either
		/// set is null or empty, or when building them throws; a throw is logged, not raised.
		/// Otherwise only the stamped CRLs and certificates are used, evaluated at the stamp's
		/// timestamp.
		/// </summary>
		private ValidationContext getValidationContext(SignatureStampInfo bStamp, TSignature signature) {
			if (bStamp != null) {
				try {
					logger.Trace($"Creating validation context with B-Stamp: {bStamp.TxHash} [{bStamp.Timestamp}]");

					var crls = this.GetBStampCrls(signature, bStamp.Crls.Select(c => c.Hash));
					var certificates = this.GetBStampCertificates(signature, bStamp.Certificates.Select(c => c.Hash));

					if (crls == null || certificates == null || !crls.Any() || !certificates.Any()) {
						logger.Info("No stamped crls or certificates available for signature. Return null context");
						return null;
					}
					return new ValidationContext {
						CrlStore = new MemoryCrlStore(crls),
						DateReference = bStamp.Timestamp,
						CertificateStore = new MemoryCertificateStore(certificates),
					};
				} catch (Exception ex) {
					logger.Error(ex, $"Error creating ValidationContext from B-Stamp");
				}
			}
			return null;
		}
		
	}

	/// <summary>
	/// Keeps items whose encoded value, hashed with an entry's algorithm, equals that entry's
	/// digest, so an empty hash list gives an empty result. Evaluation is deferred, and each
	/// comparison hashes again when the result is enumerated.
	/// </summary>
	public static class IEnumerableExtensions {
		public static IEnumerable<Crl> FilterBStamped(this IEnumerable<Crl> crls, IEnumerable<HashModel> crlHashes) {
			return crls.Where(c => crlHashes.Any(h => c.EncodedValue.CalculateHash(h.Algorithm.MapFromBStamper()).SequenceEqual(h.Digest)));
		}

		public static IEnumerable<PKCertificate> FilterBStamped(this IEnumerable<PKCertificate> certificates, IEnumerable<HashModel> certHashes) {
			return certificates.Where(c => certHashes.Any(h => c.EncodedValue.CalculateHash(h.Algorithm.MapFromBStamper()).SequenceEqual(h.Digest)));
		}
	}

	/// <summary>
	/// The container is the list of signatures found in the document, and each signature is its own
	/// signer, so GetSigners returns the list itself.
	/// </summary>
	public class XmlSignatureExplorer : SignatureExplorer<OpenXmlSignatureRequestModel, XmlSignatureResponseModel, List<Pki.Xml.XmlSignature>, Pki.Xml.XmlSignature, XmlValidationPolicyMapper> {

		public XmlSignatureExplorer(AppRequestContext requestContext) : base(requestContext) { }

		protected override string SignatureTypeName => "XML";

		protected override XmlValidationPolicyMapper CreatePolicyMapper() {
			return new XmlValidationPolicyMapper();
		}

		/// <summary>
		/// Both return empty lists, so getValidationContext yields null for XML, and a matched
		/// stamp only takes part in the certificate check after validation.
		/// </summary>
		protected override IEnumerable<PKCertificate> GetBStampCertificates(List<Pki.Xml.XmlSignature> signature, IEnumerable<HashModel> certHashes) {
			return new List<PKCertificate>();
		}

		protected override IEnumerable<Crl> GetBStampCrls(List<Pki.Xml.XmlSignature> signature, IEnumerable<HashModel> crlHashes) {
			return new List<Crl>();
		}

		protected override XmlSignatureResponseModel GetModel(List<Pki.Xml.XmlSignature> signatures, System.Collections.Generic.IEnumerable<Melsano.BStamper.Api.Transactions.SignatureStampInfo> bStamps) {
			return new XmlSignatureResponseModel {
				Signatures = signatures.ToModel(null, bStamps)
			};
		}

		/// <summary>
		/// The SHA-512 hash of the raw signature value is the same value GetSignatureHashes yields
		/// for that signature, which lets OpenAsync pair the signer with its stamp.
		/// </summary>
		protected override DigestAlgorithmAndValueModel GetSignatureHash(Pki.Xml.XmlSignature signerInfo) {
			return new DigestAlgorithmAndValueModel {
				Algorithm = TelreTo.Api.DigestAlgorithms.SHA512,
				Value = DigestAlgorithm.SHA512.ComputeHash(signerInfo.SignatureValue)
			};
		}

		protected override IEnumerable<DigestAlgorithmAndValueModel> GetSignatureHashes(List<Pki.Xml.XmlSignature> signature) => signature.Select(s => new DigestAlgorithmAndValueModel {
			Algorithm = TelreTo.Api.DigestAlgorithms.SHA512,
			Value = DigestAlgorithm.SHA512.ComputeHash(s.SignatureValue)
		});

		protected override SignerValidationResults GetSignerAuditPackageModel(Pki.Xml.XmlSignature signer, ValidationResults vr) {
			return signer.ToPdfModel(vr);
		}

		protected override PKCertificate GetSignerCertificate(Pki.Xml.XmlSignature signer) {
			return signer.SigningCertificate;
		}

		protected override IEnumerable<Pki.Xml.XmlSignature> GetSigners(List<Pki.Xml.XmlSignature> signatures) {
			return signatures;
		}

		protected override IEnumerable<CadesTimestamp> GetSignerTimestamps(Pki.Xml.XmlSignature signature) => signature.SignatureTimestamps.Select(t => t.EncapsulatedTimestamp);

		protected override DateTimeOffset? GetSigningTime(Pki.Xml.XmlSignature signerInfo) => signerInfo.SigningTime;

		/// <summary>
		/// Whitespace is preserved because changing it would alter the bytes a signature covers. A
		/// null XmlResolver stops external resources from being fetched. Parse errors, including
		/// those wrapped in InvalidDataException, become XmlParseException errors that carry the
		/// parser's message.
		/// </summary>
		protected override List<Pki.Xml.XmlSignature> OpenSignature(Stream stream, OpenXmlSignatureRequestModel request) {
			var xmlDoc = new XmlDocument {
				PreserveWhitespace = true,
				XmlResolver = null
			};
			try {
				xmlDoc.Load(stream);
			} catch (XmlException ex) {
				throw new TelreToException(ErrorCodes.XmlParseException, ex.Message, ex);
			} catch (InvalidDataException ex) when (ex.InnerException is XmlException) {
				throw new TelreToException(ErrorCodes.XmlParseException, ex.InnerException.Message, ex);
			}
			// The optional id resolution table is passed through, or null when the request has
			// none.
			return new Pki.Xml.XmlSignatureLocator(xmlDoc, request.IdResolutionTable?.ToObject()).GetSignatures();
		}
		
		protected override void SetValidationResult(XmlSignatureResponseModel response, int index, ValidationResultsModel vr) {
			// index is the signer's position from GetSigners.
			response.Signatures[index].ValidationResults = vr;
		}

		protected override ValidationResults ValidateSigner(List<Pki.Xml.XmlSignature> signature, Pki.Xml.XmlSignature signer, XmlValidationPolicyMapper policyMapper, ValidationContext validationContext) {
			// This overload is used when a stamp gave a context; its DateReference and in-memory
			// stores drive the validation.
			return signer.Validate(policyMapper, validationContext);
		}

		protected override ValidationResults ValidateSigner(List<Pki.Xml.XmlSignature> signature, Pki.Xml.XmlSignature signer, XmlValidationPolicyMapper policyMapper, DateTimeOffset? dateReference) {
			// The date reference passed in, when present, sets the time the signer is validated
			// against; without it validation runs at the current time.
			return signer.Validate(policyMapper, dateReference);
		}
	}
}
