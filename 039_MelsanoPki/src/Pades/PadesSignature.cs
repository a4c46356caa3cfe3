#region Using directives
using System;
using System.Collections.Generic;
using Melsano.Pki;
using Melsano.Pki.Util;
using Melsano.Pki.Cades;
using Melsano.Pki.Stores;
using Melsano.Pki.Pades.Valdeza;
using Melsano.Pki.Util.Licensing;
using System.Linq;
using System.IO;
#endregion

namespace Melsano.Pki.Pades
{

	/// <summary>
	/// Represents an ISO 32000-1 (PDF) signature.
	/// </summary>
	public partial class PadesSignature
	{
		#region Private variables

		ValdezaPdfHandler _pdfHandler;
		byte[] _pdf;
		LazyLoadedValue<List<PkiPdfAnnotation>> _annotations;
		Dictionary<string, ValidationResults> _documentTimestampValidationCache;
		LazyLoadedValue<IEnumerable<PkiPdfPage>> _pdfPages;
		LazyLoadedValue<List<PkiPdfPagesControl>> _pdfPagesControlRevisionsDictionary;
		LazyLoadedValue<Dictionary<int, List<PkiPdfPage>>> _pdfPagesDictionary;

		#endregion

		#region Constructor & private methods

		private PadesSignature(byte[] content) {
			_pdfHandler = new ValdezaPdfHandler();
			LicenseManager.Check(Features.Pades);
			var useLastDuplicatedSignatureField = PkiConfig.PdfUseLastDuplicatedSignatureField;
			_pdf = content;
			_pdfHandler.SetPdf(_pdf, false, true);
			_documentTimestampValidationCache = new Dictionary<string, ValidationResults>();
		}

		internal ValdezaPdfHandler PdfHandler {
			get { return _pdfHandler; }
		}

		private void setPdfHandlerPdf(ValdezaPdfHandler pdfHandler) { _pdfHandler = pdfHandler; }

		#endregion

		#region Properties

		/// <summary>
		/// Get a value indicating if the PDF complies with PDF/A standard or not.
		/// </summary>
		/// <returns>
		/// null: PDF is not a PDF/A 
		/// Enum: Standard
		/// </returns>
		public PdfAStandards? PdfAStandard
		{
			get
			{
				return _pdfHandler.GetPdfAStandard();
			}
		}

		/// <summary>
		/// Gets the PDF pages count.
		/// </summary>
		public int PagesCount {
			get { return _pdfHandler.GetPdfPagesCount(); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Opens a PDF signature from a file.
		/// </summary>
		/// <param name="path">
		/// The path to the PDF.
		/// </param>
		/// <returns>
		/// A <see cref="PadesSignature"/> representing the PDF signature.
		/// </returns>
		public static PadesSignature Open(string path) {
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				return Open(stream);
			}
		}

		/// <summary>
		/// Opens a PDF signature from a byte array.
		/// </summary>
		/// <param name="content">
		/// The PDF.
		/// </param>
		/// <returns>
		/// A <see cref="PadesSignature"/> representing the PDF signature.
		/// </returns>
		public static PadesSignature Open(byte[] content) {
			return new PadesSignature(content);
		}

		/// <summary>
		/// Opens a PDF signature from a stream.
		/// </summary>
		/// <param name="stream">
		/// The PDF.
		/// </param>
		/// <returns>
		/// A <see cref="PadesSignature"/> representing the PDF signature.
		/// </returns>
		public static PadesSignature Open(Stream stream) {
			return Open(InternalUtil.StreamToBytes(stream));
		}

		/// <summary>
		/// Checks if there is a signer with a specific signature field name.
		/// </summary>
		/// <param name="signatureFieldName">
		/// The name of the signature field.
		/// </param>
		public bool HasSignatureField(string signatureFieldName) {
			return Signers.Any(s => s.SignatureFieldName == signatureFieldName);
		}

		/// <summary>
		/// Gets the DSS associated to a specific field.
		/// </summary>
		/// <param name="signaturefieldName">Name of the signaturefield.</param>
		/// <returns>A Dss that represents the DSS in the LastDss revision.</returns>
		public Dss GetDss(string signaturefieldName = null) {

			return _pdfHandler.GetDss(signaturefieldName);
		}

		/// <summary>
		/// Gets a list of the names of the blank signatures present in the signature.
		/// </summary>
		/// <returns>A list of strings containing the names of each blank signature.</returns>
		public List<string> GetBlankSignatureNames() {

			return _pdfHandler.GetBlankSignaturesNames();
		}

		/// <summary>
		/// Gets the range of bytes signed by a specific signature.
		/// </summary>
		/// <param name="signaturefieldName">
		/// The name of the signature field.
		/// </param>
		/// <returns>
		/// A byte array corresponding to the data protected by this signature.
		/// </returns>
		public byte[] GetRangeBytes(string signaturefieldName)
		{
			using (var ms = GetRangeStream(signaturefieldName))
			{
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Gets the range of bytes signed by a specific signature.
		/// </summary>
		/// <param name="signaturefieldName">
		/// The name of the signature field.
		/// </param>
		/// <returns>
		/// A byte array corresponding to the data protected by this signature.
		/// </returns>
		internal SegmentedMemoryBuffer GetRangeStream(string signaturefieldName) {
			return _pdfHandler.GetRangeStream(signaturefieldName);
		}

		/// <summary>
		/// Dumps the PDF document contents.
		/// </summary>
		/// <returns>A string containing the whole PDF contents.</returns>
		internal string DumpPdfObjects() {
			return _pdfHandler.DumpPdfObjects();
		}

		private List<PadesSignerInfo> getSigners() {
			return _pdfHandler.GetSigners();
		}

		#region ValidateAllSignatures

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policy">The policy that should be used for validating the signatures.</param>
		/// <param name="validationContext">The context containing information useful for validating the signature.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(PadesPolicySpec policy, ValidationContext validationContext) {
			return ValidateAllSignatures((IPadesPolicyMapperBySignerInfo)new PadesStaticPolicyMapper(policy), validationContext);
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="validationContext">The context containing information useful for validating the signature.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(IPadesPolicyMapper policyMapper, ValidationContext validationContext) {
			return ValidateAllSignatures(new PadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), validationContext);
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policy">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="validationContext">The context containing information useful for validating the signature.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(IPadesPolicyMapperBySignerInfo policy, ValidationContext validationContext) {
			return validateAllSignatures(policy, null, validationContext);
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policy">The policy that should be used for validating the signatures.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(PadesPolicySpec policy, DateTimeOffset? dateReference) {
			return ValidateAllSignatures((IPadesPolicyMapperBySignerInfo)new PadesStaticPolicyMapper(policy), dateReference);
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(IPadesPolicyMapper policyMapper, DateTimeOffset? dateReference) {
			return ValidateAllSignatures(new PadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), dateReference);
		}
		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policy">The policy that should be used for validating the signatures.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(PadesPolicySpec policy) {
			return ValidateAllSignatures((IPadesPolicyMapperBySignerInfo)new PadesStaticPolicyMapper(policy));
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(IPadesPolicyMapper policyMapper) {
			return ValidateAllSignatures(new PadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper));
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policy">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(IPadesPolicyMapperBySignerInfo policy) {
			return ValidateAllSignatures(policy, default(DateTimeOffset?));
		}

		/// <summary>
		/// Validates all the signatures present in the file.
		/// </summary>
		/// <param name="policy">The policy that should be used for validating the signatures.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>A dictionary from the signers to the validation results of their signatures</returns>
		public Dictionary<PadesSignerInfo, ValidationResults> ValidateAllSignatures(IPadesPolicyMapperBySignerInfo policy, DateTimeOffset? dateReference) {
			return validateAllSignatures(policy, dateReference, null);
		}

		private Dictionary<PadesSignerInfo, ValidationResults> validateAllSignatures(IPadesPolicyMapperBySignerInfo policy, DateTimeOffset? dateReference, ValidationContext validationContext = null) {
			Dictionary<PadesSignerInfo, ValidationResults> results = new Dictionary<PadesSignerInfo, ValidationResults>();
			DateTimeOffset? dateReference2 = dateReference;
			ValidationContext validationContext2 = validationContext;
			// Copy Signers before reversing so the shared list keeps its order. Signers puts later
			// signatures at higher indexes (see validateDocTimestampPresence), so after the
			// reversal the newest signature or document timestamp is validated first. That way a
			// timestamp is checked before the signatures it covers.
			var signers = new List<PadesSignerInfo>(Signers);
			signers.Reverse();
			if (validationContext2 == null) {
				validationContext2 = createValidationContext(signers, null, dateReference2);
			}

			// Each signer is validated with the context left by the previous, newer entry. Once a
			// valid document timestamp is met, every older signer after it is judged at that
			// timestamp's time, using the DSS attached to the timestamp's field.
			foreach (var signerInfo in signers) {
				DateTimeOffset? timestamptGenTime;
				ValidationResults result = validateSignature(signerInfo, policy, validationContext2, dateReference2, out timestamptGenTime);
				if(result.IsValid && signerInfo.IsTsp && timestamptGenTime != null) {
					validationContext2 = ValidationContext.Create(this.GetDss(signerInfo.SignatureFieldName), timestamptGenTime.Value);
					// Link the online CRL store after the DSS store so revocation data the DSS
					// lacks can still be fetched for the older signatures.
					validationContext2.CrlStore = new LinkedCrlStore(validationContext2.CrlStore, OnlineCrlStore.Instance);
					// The gen time also becomes the reference date passed on to the remaining
					// signers, replacing any date the caller gave.
					dateReference2 = timestamptGenTime;
				}

				results.Add(signerInfo, result);
			}
			return results;
		}

		#endregion

		#region ValidateSignature

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="validationContext">The context containing information useful for validating the signature.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapperBySignerInfo policyMapper, ValidationContext validationContext) {
			return validateSignature(signerInfo, policyMapper, null, validationContext);
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="validationContext">The context containing information useful for validating the signature.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapper policyMapper, ValidationContext validationContext) {
			return ValidateSignature(signerInfo, new PadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), validationContext);
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policy">The policy that should be used for validating the signature.</param>
		/// <param name="validationContext">The context containing information useful for validating the signature.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, PadesPolicySpec policy, ValidationContext validationContext) {
			return ValidateSignature(signerInfo, (IPadesPolicyMapperBySignerInfo)new PadesStaticPolicyMapper(policy), validationContext);
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapperBySignerInfo policyMapper) {
			return ValidateSignature(signerInfo, policyMapper, default(DateTimeOffset?));
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapper policyMapper) {
			return ValidateSignature(signerInfo, new PadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper));
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapper policyMapper, DateTimeOffset? dateReference) {
			return ValidateSignature(signerInfo, new PadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), dateReference);
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policy">The policy that should be used for validating the signature.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, PadesPolicySpec policy) {
			return ValidateSignature(signerInfo, (IPadesPolicyMapperBySignerInfo)new PadesStaticPolicyMapper(policy));
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policy">The policy that should be used for validating the signature.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, PadesPolicySpec policy, DateTimeOffset? dateReference) {
			return ValidateSignature(signerInfo, (IPadesPolicyMapperBySignerInfo)new PadesStaticPolicyMapper(policy), dateReference);
		}

		/// <summary>
		/// Validates a given signature.
		/// </summary>
		/// <param name="signerInfo">The signer of the signature.</param>
		/// <param name="policyMapper">An object that, based on the signer's certificate, determines which policy should be used for validating the signature.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>The validation results.</returns>
		public ValidationResults ValidateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapperBySignerInfo policyMapper, DateTimeOffset? dateReference) {
			return validateSignature(signerInfo, policyMapper, dateReference, null);
		}

		private ValidationResults validateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapperBySignerInfo policyMapper, DateTimeOffset? dateReference, ValidationContext validationContext = null) {
			// A context is built only when there is a reference date or the document has a DSS.
			// Otherwise null is passed on, and the CAdES validation decides where its stores come
			// from.
			if (validationContext == null && (dateReference.HasValue || _pdfHandler.HasDss())) {
				validationContext = createValidationContext(signerInfo, null, dateReference);
			}
			return validateSignature(signerInfo, policyMapper, validationContext, dateReference, out _);
		}

		private ValidationResults validateSignature(PadesSignerInfo signerInfo, IPadesPolicyMapperBySignerInfo policyMapper, ValidationContext validationContext, DateTimeOffset? dateReference, out DateTimeOffset? timestamptGenTime) {

			// The signer must be one of this document's own Signers. Byte ranges and field names
			// are looked up in this PDF, so a signer from another document would check the wrong
			// data.
			if (!this.Signers.Contains(signerInfo)) {
				throw new InvalidOperationException(t.A(1625929267));
			}
			ValidationResults result = new ValidationResults();
			timestamptGenTime = null;

			PadesPolicySpec policy;
			try {
				// A policy the mapper rejects ends validation at once with a single error. No
				// signature, DSS or annotation checks run.
				policy = policyMapper.GetPolicy(signerInfo);
			} catch (UnacceptableSignaturePolicyException ex) {
				result.AddError(new ValidationItem(ValidationItemTypes.UnacceptableSignaturePolicy, ex.Message));
				return result;
			}

			try {
				if (signerInfo.IsTsp) {
					var timestampResult = validateTimestamp(signerInfo, policy, validationContext, dateReference, out timestamptGenTime);
					// Document timestamp results are cached by field name so
					// validateDocTimestampPresence can reuse them when validating the signature
					// the timestamp covers. A timestamp returns here, before the DSS, annotation
					// and timestamp-presence checks, which apply only to ordinary signatures.
					_documentTimestampValidationCache[signerInfo.SignatureFieldName] = timestampResult;
					return timestampResult;
				}

				// The CMS signature is detached, so the signed byte ranges are supplied as
				// external data. The range stream is disposed once validation has read it.
				using (var signedData = GetRangeStream(signerInfo.SignatureFieldName)) {
					signerInfo.Signature.SetExternalData(signedData);
					result.MergeWith(signerInfo.Signature.ValidateSignature(signerInfo.Signer, policy.GetSignerCadesPolicy(), dateReference, null, validationContext));
				}
			} catch (InvalidSegmentsException) {
				result.AddError(new ValidationItem(ValidationItemTypes.InvalidPdfByteRange));
				return result;
			}

			// Signature policy must have a meaningful value
			if (signerInfo.Signer.SignaturePolicy == null ||
				String.IsNullOrEmpty(signerInfo.Signer.SignaturePolicy.Oid)) {
				if (signerInfo.Signer.CommitmentType != null) {
					result.AddFailure(new ValidationItem(ValidationItemTypes.ForbiddenSignedAttributePresent, t.A(1625929326)), policy.ValidationLevels);
				}
			}

			validateDss(signerInfo, result, policy);
			validateAnnotations(signerInfo, result, policy);
			validateDocTimestampPresence(signerInfo, result, policy);

			return result;
		}
		/// <summary>
		/// Validates a document timestamp and its message imprint. The gen time is passed out only
		/// when the whole result, including the imprint check, is valid. Callers use a null gen
		/// time to mean "do not switch context".
		/// </summary>
		private ValidationResults validateTimestamp(PadesSignerInfo signerInfo, PadesPolicySpec policy, ValidationContext validationContext, DateTimeOffset? dateReference, out DateTimeOffset? timestampGenTime) {

			timestampGenTime = null;
			var result = signerInfo.Signature.ValidateSignature(signerInfo.Signer, policy.StamperSpecs.TimestampValidationSpec, dateReference, null, validationContext);
			var timestamp = signerInfo.Signature as CadesTimestamp;
			this.validateDocTimestampMessageImprint(signerInfo, timestamp, result, policy);
			if (result.IsValid) {
				timestampGenTime = timestamp.GenTime;
			}

			return result;
		}

		/// <summary>
		/// The imprint must equal the hash of this field's signed byte ranges, computed with the
		/// algorithm named in the imprint itself. Any difference is a failure at the policy's
		/// levels.
		/// </summary>
		private void validateDocTimestampMessageImprint(PadesSignerInfo timestampSigner, CadesTimestamp timestamp, ValidationResults result, PadesPolicySpec policy) {
			using (var signedData = GetRangeStream(timestampSigner.SignatureFieldName)) {
				var mi = timestamp.TstInfo.MessageImprint;
				var hash = mi.Algorithm.ComputeHash(signedData);
				if (!hash.ByteArraySequenceEqual(mi.Value)) {
					result.AddFailure(new ValidationItem(ValidationItemTypes.TimestampMessageImprintMismatch), policy.ValidationLevels);
					return;
				}

				result.AddPassedCheck(Language.GetString(PadesMessageKeys.DocTimestampMessageImprintValid));
			}
		}

		/// <summary>
		/// Returns a context that can be used when creating CAdES validation contexts.
		/// </summary>
		/// <param name="signerInfo">The signer.</param>
		/// <param name="signaturefieldName">The name of the signature field.</param>
		/// <param name="dateReference">The reference date that should be used for performing the validation.</param>
		/// <returns>A context.</returns>
		private ValidationContext createValidationContext(PadesSignerInfo signerInfo, string signaturefieldName = null, DateTimeOffset? dateReference = null) {
			return createValidationContext(new List<PadesSignerInfo>() { signerInfo }, signaturefieldName, dateReference);
		}

		/// <summary>
		/// Builds a context from the DSS together with every given signer's embedded certificates
		/// and CRLs. GetDss errors are swallowed, so dss may be null here and the stores below must
		/// accept that.
		/// </summary>
		private ValidationContext createValidationContext(List<PadesSignerInfo> signers, string signaturefieldName = null, DateTimeOffset? dateReference = null) {

			Dss dss = null;
			try {
				dss = this.GetDss(signaturefieldName);
			} catch {
			}

			var signatures = signers.Select(s => s.Signature);
			var signaturesCrlStore = new LinkedCrlStore(signatures.Select(s => new CadesSignatureCrlStore(s)));

			// With no reference date the check runs at the current time, and online sources come
			// first. With a reference date the embedded data comes first, and OCSP uses only the
			// DSS store, which is null when there is no DSS.
			var validationContext = new ValidationContext() {
				DateReference = dateReference ?? PkiTimeProvider.Now,
				CertificateStore = new LinkedCertificateStore(
					signatures
					.Cast<ICertificateStore>()
					.Concat(new[] { dss })
				),
				CrlStore = dateReference.HasValue
					? new LinkedCrlStore(dss, signaturesCrlStore, OnlineCrlStore.Instance)
					: new LinkedCrlStore(OnlineCrlStore.Instance, dss, signaturesCrlStore),
				OcspStore = dateReference is null ? new LinkedOcspStore(OnlineOcspStore.Instance, dss?.GetOcspStore()) : dss?.GetOcspStore()
			};

			return validationContext;
		}

		/// <summary>
		/// Any exception from the annotation checks is logged and turned into an annotation-change
		/// failure rather than thrown, so an unreadable structure never passes silently.
		/// </summary>
		private void validateAnnotations(PadesSignerInfo signerInfo, ValidationResults result, PadesPolicySpec policy) {

			try {
				validateDocMdp(signerInfo, result, policy);
				validateAnnotationChanges(signerInfo, result, policy);
			} catch (Exception ex) {
				Logger.Error(ex, t.A(1625929631));
				result.AddFailure(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature), policy.ValidationLevels);
			}
		}

		private void validateDocMdp(PadesSignerInfo signerInfo, ValidationResults result, PadesPolicySpec policy) {

			// take all the non signature annotations that are after that signature
			IEnumerable<PkiPdfAnnotation> relevantAnnotations = this.PdfAnnotations.Where(a => !a.IsSignature && !PdfObjectsEncoder.IsInsideByteRange(a.Offset, signerInfo.ByteRange));
			if (!relevantAnnotations.Any())
				return;

			// The certification level is taken from the first signer in Signers, whichever signer
			// is being validated.
			PadesCertificationLevel certificationLevel = this.Signers.First().CertificationLevel;
			if (certificationLevel == PadesCertificationLevel.NotCertified) {
				// Not certified: later annotations are a failure at the policy's levels. Certified
				// with no changes allowed: they are a hard error whatever the policy says.
				result.AddFailure(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature), policy.ValidationLevels);
				return;
			}

			if (certificationLevel == PadesCertificationLevel.CertifiedNoChangesAllowed) {
				result.AddError(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature));
				return;
			}

			// Form filling allows only widget annotations afterwards. Any other certification
			// level accepts every later annotation.
			bool onlyWidgetAreAfterRelevantSignature = relevantAnnotations.All(a => a.Type == PdfAnnotationTypes.Widget);

			if (certificationLevel == PadesCertificationLevel.CertifiedFormFilling && !onlyWidgetAreAfterRelevantSignature) {
				result.AddError(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature));
				return;
			}
		}

		private void validateAnnotationChanges(PadesSignerInfo signerInfo, ValidationResults result, PadesPolicySpec policy) {

			// This page-level comparison applies only to documents that are not certified.
			// Certified documents are judged by validateDocMdp alone.
			var certificationLevel = this.Signers.First().CertificationLevel;
			if (certificationLevel != PadesCertificationLevel.NotCertified) {
				return;
			}

			// select all pages inside the byte range
			List<PkiPdfPage> pagesSigned = new List<PkiPdfPage>(from p in this.PdfPages
										 where PdfObjectsEncoder.IsInsideByteRange(p.Offset, signerInfo.ByteRange)
										 orderby p.Offset descending
										 select p);


			// we invert the list, it means: order them from the last revison to the first
			// then we use a dictionary to select the last version of each page
			Dictionary<int, PkiPdfPage> lastPagesRevisions = new Dictionary<int, PkiPdfPage>();
			foreach (var page in pagesSigned) {
				if (!lastPagesRevisions.ContainsKey(page.Number)) {
					lastPagesRevisions[page.Number] = page;
				}
			}

			// select all pages that are after the siganture 
			var pagesAfterSignature = (from p in this.PdfPages
									   where !PdfObjectsEncoder.IsInsideByteRange(p.Offset, signerInfo.ByteRange)
									   select p);

			var references = this.PdfHandler.GetPdfXReferences();
			foreach (var pair in lastPagesRevisions) {
				var signedPage = pair.Value;
				// get all annotations array that arein the same revision of page
				PkiPdfArray pageAnnotationArrayReference = null;

				if (signedPage.HasAnnotationsIndirectRef) {
					// References are indexed by object number, and each entry lists that object's
					// occurrences across revisions.
					var pageAnnotationArray = references[signedPage.AnnotationsIndirectRef.Number];
					var arraysInSameRevisionThatPage = pageAnnotationArray.Where(e => PdfObjectsEncoder.IsInsideByteRange(e.Offset, signerInfo.ByteRange));
					// Pick the newest version of the annotations array that is still covered by
					// the signature, or null if none is.
					pageAnnotationArrayReference = arraysInSameRevisionThatPage.OrderByDescending(a => a.Offset).Select(a => new PkiPdfArray(a.PdfObject)).FirstOrDefault();

					// validate if page annotations array was changed (by reference or by length of info)
					if (pageAnnotationArrayReference?.References != null && !this.validatePageAnnotationsArrayByReference(signerInfo, pageAnnotationArrayReference.References, signedPage.AnnotationsIndirectRef.Number)) {
						result.AddFailure(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature), policy.ValidationLevels);
						return;
					}
				}

				// we search for an annotation array in revisions that are after the signed page
				pageAnnotationArrayReference = pageAnnotationArrayReference ?? signedPage.AnnotationsRef;
				if (pageAnnotationArrayReference?.References != null) {

					// Every later revision of the same page must still hold all signed annotation
					// references. Added annotations are allowed here; removed or replaced ones
					// fail.
					foreach (var page in pagesAfterSignature.Where(p => p.Number == signedPage.Number)) {
						if (page.HasAnnotationsIndirectRef) {
							if (!this.validatePageAnnotationsArrayByReference(signerInfo, pageAnnotationArrayReference.References, page.AnnotationsIndirectRef.Number)) {
								result.AddFailure(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature), policy.ValidationLevels);
								return;
							}
						} else if (pageAnnotationArrayReference.References.All(p => this.hasAnnotationRefOnArray(p, page.AnnotationsRef))) {
							continue;
						} else {
							result.AddFailure(new ValidationItem(ValidationItemTypes.PdfAnnotationChangesAfterSignature), policy.ValidationLevels);
							return;
						}

					}

				}
			}

		}

		/// <summary>
		/// Returns true when no version of the array was written after the signature, or when every
		/// later version still holds all initial references.
		/// </summary>
		private bool validatePageAnnotationsArrayByReference(PadesSignerInfo signerInfo, IEnumerable<PkiPdfObjectReference> initialReferences, int referencedObjectnumber) {

			// check for annotatiosn array after that signature
			var annotationReferencesAfterSign = from e in this.PdfHandler.GetPdfXReferences()[referencedObjectnumber]
												where !PdfObjectsEncoder.IsInsideByteRange(e.Offset, signerInfo.ByteRange)
												select new PkiPdfArray(e.PdfObject);

			// if annotation array does not contain the signed objects anymore, it's because it has changed
			foreach (var pageAnnotationReference in annotationReferencesAfterSign) {
				if (!initialReferences.All(r => this.hasAnnotationRefOnArray(r, pageAnnotationReference))) {
					return false;
				}
			}
			return true;
		}

		private bool hasAnnotationRefOnArray(PkiPdfObjectReference reference, PkiPdfArray newAnnotationReferences) {
			if (newAnnotationReferences == null) {
				return false;
			}

			// Both object number and generation must match. A reused object number with a new
			// generation counts as a different annotation.
			return newAnnotationReferences.References.Any(r => r.Number == reference.Number && r.Generation == reference.Generation);
		}

		private void validateDss(PadesSignerInfo signerInfo, ValidationResults result, PadesPolicySpec policy) {

			// With no DSS requirements the VRI requirements are skipped as well.
			var dssMandatioryEntries = policy.SignerSpecs.AttributeValidation.Dss;
			if (dssMandatioryEntries == null || !dssMandatioryEntries.Any()) {
				return;
			}

			List<string> missingEntries;
			List<string> onlyTrueIfAllList = new List<string>() { t.A(1625929687), t.A(1625929693), t.A(1625929513), t.A(1625929524), t.A(1625929472), t.A(1625929503), t.A(1625929591), t.A(1625929548), t.A(1625963740), t.A(1625918875), t.A(1625929563), t.A(1625927857), t.A(1625927816) };
			var myDictonary = this.PdfHandler.HasDssEntries(onlyTrueIfAllList);
			// Policy keys are translated to PDF entry names. Keys without a mapping fall back to
			// the enum's own name.
			var dictionaryDssPolicyEntrieNameRequiriment = policy.SignerSpecs.AttributeValidation.Dss.ToDictionary(pair => PdfObjectsEncoder.DssEntryNamesDictionary.TryGetValue(pair.Key, out string entryName) ? entryName : pair.Key.ToString(), pair => pair.Value);
			var dictionaryVriPolicyEntrieNameRequiriment = policy.SignerSpecs.AttributeValidation.Vri?.ToDictionary(pair => PdfObjectsEncoder.VriEntryNamesDictionary.TryGetValue(pair.Key, out string entryName) ? entryName : pair.Key.ToString(), pair => pair.Value);


			missingEntries = getMissingDssEntries(dictionaryDssPolicyEntrieNameRequiriment, myDictonary);

			var dssVriMandatoryEntries = policy.SignerSpecs.AttributeValidation.Vri;
			if (dssVriMandatoryEntries != null && dssVriMandatoryEntries.Any()) {
				var myVriDictonary = this.PdfHandler.HasVriEntries(signerInfo.SignatureFieldName, onlyTrueIfAllList);
				var missingVriEntries = getMissingDssEntries(dictionaryVriPolicyEntrieNameRequiriment, myVriDictonary);

				missingEntries.AddRange(missingVriEntries);
			}

			if (missingEntries.ListAny()) {
				result.AddFailure(new ValidationItem(ValidationItemTypes.RequiredDssEntryMissing, Language.GetString(PadesMessageKeys.DssEntriesMissing, String.Join(t.A(1626016083), missingEntries))), policy.ValidationLevels);
			}

		}

		/// <summary>
		/// Entry names come back in policy order, with mandatory entries first and then any
		/// optional pairs that are wholly absent.
		/// </summary>
		private List<string> getMissingDssEntries(Dictionary<string, ValidationRequirementLevels> dictionaryPolicyEntrieNameRequiriment, Dictionary<string, bool> myDictonary) {
			var missingEntries = new List<string>();

			// first: we find for all entries marked as mandatory, if they are not marked in pdf. because if it is, no need to check all the other cases.
			foreach (var entryName in dictionaryPolicyEntrieNameRequiriment) {
				// Only a Must entry that the handler reports as absent is listed. Entries the
				// handler does not report are passed over here.
				if (myDictonary.TryGetValue(entryName.Key, out bool entryValue) &&
					entryName.Value == ValidationRequirementLevels.Must && !entryValue) {
					missingEntries.Add(entryName.Key);
				}
			}
			// second: we check the case CRL and CRLs.
			List<string> listCaseCrl = new List<string>() { t.A(1625929513), t.A(1625929524) };
			// When both entries of the pair are only optional, at least one of them must be
			// present. If neither is, both names are reported. The indexer requires the handler to
			// report both names, or it throws KeyNotFoundException.
			if (listCaseCrl.All(c => dictionaryPolicyEntrieNameRequiriment.TryGetValue(c, out ValidationRequirementLevels optionality)
						&& optionality == ValidationRequirementLevels.May) && !listCaseCrl.Any(c => myDictonary[c])) {
				missingEntries.AddRange(listCaseCrl);
			}

			// thrid: we check the case DOCCRL and DOCCRLS.
			List<string> listDocCrl = new List<string>() { t.A(1625963740), t.A(1625918875) };
			if (listDocCrl.All(c => dictionaryPolicyEntrieNameRequiriment.TryGetValue(c, out ValidationRequirementLevels optionality)
						&& optionality == ValidationRequirementLevels.May) && !listDocCrl.Any(c => myDictonary[c])) {
				missingEntries.AddRange(listDocCrl);
			}

			return missingEntries;
		}

		private void validateDocTimestampPresence(PadesSignerInfo signerInfo, ValidationResults result, PadesPolicySpec policy) {
			var requirementLevel = policy.SignerSpecs.AttributeValidation.DocumentTimestamp;
			if (!InternalUtil.IsRequired(requirementLevel)) {
				return;
			}

			// The document timestamp covering a signature must be the very next entry in Signers.
			// For example, in [signature A, timestamp B], A finds index 0, and index 1 must be B
			// with IsTsp.
			var signerIndex = 1 + Signers.FindIndex(s => s.SignatureFieldName == signerInfo.SignatureFieldName);
			if (!(signerIndex < Signers.Count && Signers[signerIndex].IsTsp)) {
				result.AddFailure(new ValidationItem(ValidationItemTypes.InvalidDocumentTimestamp, Language.GetString(PadesMessageKeys.DocumentTimestampMissing)), requirementLevel);
				return;
			}

			var timestampSigner = Signers[signerIndex];
			ValidationResults docTimestampResults;
			// Only a valid cached result is trusted. A missing or invalid one is validated again
			// with no context and no reference date.
			if (_documentTimestampValidationCache.TryGetValue(timestampSigner.SignatureFieldName, out docTimestampResults) && docTimestampResults.IsValid) {
				return;
			}

			DateTimeOffset? timestampGenTime;
			docTimestampResults = validateTimestamp(timestampSigner, policy, null, null, out timestampGenTime);
			if (!docTimestampResults.IsValid) {
				result.AddFailure(new ValidationItem(ValidationItemTypes.InvalidDocumentTimestamp, docTimestampResults), requirementLevel);
				return;
			}

			// Only valid results are cached here, so a failing timestamp is checked again on the
			// next call.
			_documentTimestampValidationCache[timestampSigner.SignatureFieldName] = docTimestampResults;
		}

		private List<PkiPdfAnnotation> getAnnotations() {
			return _pdfHandler.GetAnnotations();
		}

		IEnumerable<PkiPdfPage> getPages() {
			// Flattens every revision's pages into one sequence, so the same page number can
			// appear once per revision.
			return this.PdfPagesDictionary.SelectMany(pair => pair.Value);
		}

		List<PkiPdfPagesControl> getPagesControlRevisions() {
			return _pdfHandler.GetPagesControlRevisionsDictionary();
		}

		Dictionary<int, List<PkiPdfPage>> getPagesRevisions() {
			return _pdfHandler.GetPagesRevisionsDictionary();
		}

		#endregion

		#endregion

	}
}
