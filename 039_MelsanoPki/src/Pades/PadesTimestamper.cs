using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Stores;
using Melsano.Pki.Exceptions;

namespace Melsano.Pki.Pades {

	/// <summary>
	/// A class for PDF stamping in the PAdES format
	/// </summary>
	public class PadesTimestamper {

		private PadesSignature _padesSignature;

		private ITimestampRequester _tsRequester;

		private PadesPolicySpec _policy;

		private PadesVisualRepresentation2 _visualRepresentation = null;

		private string _signingReason;

		private bool _isStamped = false;

		private string _customSignatureFieldName = null;

		private PadesCertificationLevel _certificationLevel = PadesCertificationLevel.NotCertified;

		private byte[] _stampedPdf;

		private List<DssEntry> _dssEntries = null;

		private bool _throwIfInvalidPreviousSigner;

		private readonly List<ValidationResults> _signersValidationResult = null;

		public PadesTimestamper() {
			_signersValidationResult = new List<ValidationResults>();
			_dssEntries = new List<DssEntry>();
		}

		/// <summary>
		/// If true then throws exception if previous signer verification failed. default = false (set only for SIGNER && TIMESTAMP and while StamperSpecs.EnableLtv==true)
		/// </summary>
		public bool ThrowIfInvalidPreviousSigner {
			get { return _throwIfInvalidPreviousSigner; }
			set { _throwIfInvalidPreviousSigner = value; }
		}

		/// <summary>
		/// Get Signers Validation Result Object
		/// </summary>
		public List<ValidationResults> SignersValidationResult {
			get { return _signersValidationResult; }
		}

		/// <summary>
		/// Sets the PDF to be stamped
		/// </summary>
		/// <param name="content">the PDF content as a byte array</param>
		public void SetPdf(byte[] content) {
			_padesSignature = PadesSignature.Open(content);
		}

		/// <summary>
		/// Sets the PDF to be stamped
		/// </summary>
		/// <param name="stream">the PDF content as a stream</param>
		public void SetPdf(Stream stream) {
			_padesSignature = PadesSignature.Open(stream);
		}

		/// <summary>
		/// Sets the PDF to be stamped
		/// </summary>
		/// <param name="path">the path to the PDF file</param>
		public void SetPdf(string path) {
			_padesSignature = PadesSignature.Open(path);
		}

		/// <summary>
		/// Gets the timestamped PAdES signature. This method can only be called
		/// after the Stamp method.
		/// </summary>
		/// <returns>the PDF content as a byte array</returns>
		public byte[] GetStampedSignature() {
			if (!_isStamped)
				throw new InvalidOperationException(SR.GetString(SR.MsgInvokeAfterCall, "GetStampedSignature()", "Stamp()"));
			if (_stampedPdf == null)
				_stampedPdf = _padesSignature.PdfHandler.GetSignedPdfStream().ToArray();
			return _stampedPdf;
		}

		/// <summary>
		/// Sets the timestamp policy
		/// </summary>
		/// <param name="policy">the timestamp policy</param>
		public void SetPolicy(PadesPolicySpec policy) {
			this._policy = policy;
		}

		/// <summary>
		/// Sets the timestamp requester
		/// </summary>
		/// <param name="tsRequester">the timestamp requester</param>
		public void SetTimestampRequester(ITimestampRequester tsRequester) {
			_tsRequester = tsRequester;
		}

		/// <summary>
		/// Sets the visual representation
		/// </summary>
		/// <param name="visualRepresentation">the visual representation</param>
		public void SetVisualRepresentation(PadesVisualRepresentation2 visualRepresentation) {
			_visualRepresentation = visualRepresentation;
		}

		/// <summary>
		/// Sets a custom name to be given to the signature field in the PDF
		/// </summary>
		/// <param name="name">the custom name to use</param>
		public void SetCustomSignatureFieldName(string name) {
			_customSignatureFieldName = name;
		}

		/// <summary>
		/// Sets the reason of the signature
		/// </summary>
		/// <param name="reason">the reason of the signature</param>
		public void SetReason(string reason) {
			this._signingReason = reason;
		}

		/// <summary>
		/// Sets the levels of certification desired
		/// </summary>
		/// <param name="certLevel">the levels of certification, as an PadesCertificationLevel instance</param>
		public void SetCertificationLevel(PadesCertificationLevel certLevel) {
			this._certificationLevel = certLevel;
		}

		/// <summary>
		/// Add new entry to DSS, support duplicates!
		/// </summary>
		/// <param name="dssEntry"></param>
		internal void AddDssEntry(DssEntry dssEntry) {
			_dssEntries.Add(dssEntry);
		}

		/// <summary>
		/// Add new List of entries to DSS, support duplicates!
		/// </summary>
		/// <param name="dssEntries"></param>
		internal void AddDssEntry(IEnumerable<DssEntry> dssEntries) {
			_dssEntries.AddRange(dssEntries);
		}

		/// <summary>
		/// Executes the timestamping of the PDF
		/// </summary>
		public void Stamp() {
			verifyParameters();

			// If a custom signature field name was provided, set it
			if (_customSignatureFieldName != null)
				_padesSignature.PdfHandler.SetSignatureFieldName(_customSignatureFieldName);

			_padesSignature.PdfHandler.CreateSignatureDictionary(PadesFilters.AdobePPKLite, PadesSubFilters.EtsiRfc3161);

			_padesSignature.PdfHandler.SetDeveloperExtensions(new List<PdfDeveloperExtension>() { PdfDeveloperExtension.EsicLevel2 });

			_padesSignature.PdfHandler.SetCertificationLevel(_certificationLevel);

			//Previous Signer/TimeStamp
			if ((_padesSignature.Signers.Count > 0) && (_policy.StamperSpecs.EnableLtv)) {
				// When the last existing signature is itself a timestamp, only its signing
				// certificate is validated; otherwise every earlier signer is walked by getDss,
				// which also fills SignersValidationResult.
				List<DssEntry> dss = _padesSignature.Signers.Last().IsTsp == false ? getDss() : getSingleDss(_padesSignature.Signers.Last());

				// This check runs after validation results are collected and before anything is
				// written to the DSS, so a rejected previous signer leaves the document without
				// the added validation data.
				if (ThrowIfInvalidPreviousSigner) {
					if (SignersValidationResult.Any(r => !r.IsValid)) {
						throw new InvalidPreviousSignerException();
					}
				}
				_padesSignature.PdfHandler.AddToDss(dss);
			}

			// Entries added through AddDssEntry are written whether or not LTV is enabled or
			// previous signers exist, and duplicates are passed on as given.
			if (_dssEntries.ListAny()) {
				_padesSignature.PdfHandler.AddToDss(_dssEntries);
			}

			if  (_signingReason != null)
				_padesSignature.PdfHandler.SetSigningReason(_signingReason);
			_padesSignature.PdfHandler.SetVisibleSignature(_visualRepresentation, PkiTimeProvider.Now);
			// The range stream covers the document except the space reserved for the timestamp
			// token; 5120 is the size passed for that reservation, so a larger token would not
			// fit.
			Stream stream = _padesSignature.PdfHandler.GenarateRangeStream(5120);

			// Create digest of the PDF being signed
			DigestAlgorithm digestAlgorithm = _policy.DigestAlgorithms.ListFirstOrDefault();
			// Only the first digest algorithm of the policy is used, so the policy must list at
			// least one.
			DigestAlgorithmAndValue toStampHash = new DigestAlgorithmAndValue(digestAlgorithm, digestAlgorithm.ComputeHash(stream));

			// Request the timestamp
			CadesTimestamp tst = _tsRequester.GetTimestamp(toStampHash);

			// A token without signers cannot be validated or added to the DSS, so it is rejected
			// before the document is finalized.
			if (tst.Signers.ListAny() == false)
				throw new Exception(SR.GetString(SR.MsgPadesTimestampNotContainingCerts));

			// The timestamp's own validation result is kept alongside the previous signers'
			// results, so SignersValidationResult ends with this entry.
			ValidationResults results = tst.ValidateSignature(tst.Signers.First(), _policy.StamperSpecs.TimestampValidationSpec);
			if (!results.IsValid)
				throw new ValidationException(results);
			SignersValidationResult.Add(results);

			// Finish the signing procedure
			_padesSignature.PdfHandler.Finalize(tst.EncodedValue);

			// Fetch the stamped pdf content
			_stampedPdf = _padesSignature.PdfHandler.GetSignedPdfStream().ToArray();
			// The handler is disposed here, so GetStampedSignature must rely on the cached
			// _stampedPdf instead of reading the handler again.
			_padesSignature.PdfHandler.Dispose();

			//Add New Signature-Ltv-Enabled
			if (!_padesSignature.Signers.ListAny() && _certificationLevel != PadesCertificationLevel.CertifiedNoChangesAllowed) {
				_padesSignature = PadesSignature.Open(_stampedPdf);
				_padesSignature.PdfHandler.OpenStamper();
				//Certificate validation
				_padesSignature.PdfHandler.AddToDss(new DssEntry[] { new DssEntry(_padesSignature.Signers.Last().SignatureFieldName, tst.Signers.First().SigningCertificate, results) });
				_padesSignature.PdfHandler.CloseStamper();
				_stampedPdf = _padesSignature.PdfHandler.GetStampedPdf();
				_padesSignature.PdfHandler.Dispose();
			}
			// This is set only after every step has succeeded, so a failure anywhere leaves
			// GetStampedSignature throwing.
			_isStamped = true;
		}

		/// <summary>
		/// Validates only the last signer certificate inside the given timestamp signature and
		/// records the result.
		/// </summary>
		private List<DssEntry> getSingleDss(PadesSignerInfo signerInfo) {

			var validationOptions = new CertificateValidationOptions(_policy) {
				CertificateStore = _policy.GetCertificateStore(),
				ValidationLevels = _policy.ValidationLevels,
			};

			PKCertificate tstCert = signerInfo.Signature.Signers.Last().SigningCertificate;
			ValidationResults validationResult = tstCert.Validate(validationOptions);
			SignersValidationResult.Add(validationResult);
			return new List<DssEntry>() { new DssEntry(signerInfo.SignatureFieldName, tstCert, validationResult) };
		}

		private List<DssEntry> getDss() {

			var padesSignatureMod = _padesSignature;
			var signers = new List<PadesSignerInfo>(padesSignatureMod.Signers);

			List<DssEntry> dssEntries = new List<DssEntry>();

			var certificateValidationOptions = new CertificateValidationOptions(_policy) {
				CertificateStore = _policy.GetCertificateStore(),
				ValidationLevels = _policy.ValidationLevels,
			};

			// The loop stops at the first timestamp signature, so signatures after it get no DSS
			// entries from here.
			foreach (PadesSignerInfo signerInfo in signers) {
				if (signerInfo.IsTsp) {
					ValidationResults results = signerInfo.Signature.ValidateSignature(signerInfo.Signature.Signers.ListFirstOrDefault(), _policy.StamperSpecs.TimestampValidationSpec);
					SignersValidationResult.Add(results);
					dssEntries.Add(new DssEntry(signerInfo.SignatureFieldName, signerInfo.Signer.SigningCertificate, results));
					break;
				}

				PKCertificate tstCert = signerInfo.Signature.Signers.Last().SigningCertificate;
				ValidationResults validationResult = tstCert.Validate(certificateValidationOptions);
				SignersValidationResult.Add(validationResult);
				dssEntries.Add(new DssEntry(signerInfo.SignatureFieldName, signerInfo.Signer.SigningCertificate, validationResult));

				//Specific PKI for TimeStamp
				if (signerInfo.Signer.SignatureTimeStamps.ListAny() && _policy.SignerSpecs.CmsSignatureTimestampPolicy != null) {
					PKCertificate cert = signerInfo.Signer.SignatureTimeStamps.First().Signers.ListFirstOrDefault()?.SigningCertificate;
					try {
						ValidationResults res = cert.Validate(_policy.SignerSpecs.CmsSignatureTimestampPolicy);
						if (res.IsValid) {
							dssEntries.Add(new DssEntry(null, cert, res) {
								CmsSignedData = signerInfo.Signer.SignatureTimeStamps.First().EncodedValue
							});
						}
					} catch { }
				}
			}

			return dssEntries;
		}

		/// <summary>
		/// Checks the three inputs Stamp cannot run without; the visual representation, reason and
		/// field name may stay unset.
		/// </summary>
		private void verifyParameters() {
			if (_padesSignature == null)
				throw new Exception(SR.GetString(SR.MsgPadesTimestampWithoutPdf));
			if (_tsRequester == null)
				throw new Exception(SR.GetString(SR.MsgPadesTimestampWithoutTSRequester));
			if (_policy == null)
				throw new Exception(SR.GetString(SR.MsgPadesTimestampWithoutPolicy));
		}

	}

}
