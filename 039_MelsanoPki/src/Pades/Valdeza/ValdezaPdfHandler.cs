/*
 * Wraps one iTextSharp reader and stamper around a single PDF, to create PAdES signatures and to
 * read them back. Signing runs in this order: SetPdf, then CreateSignatureDictionary, which builds
 * the signature stamper, then the optional setters, then GenarateRangeStream to reserve the
 * Contents space and expose the bytes to digest, then Finalize to write the CMS. The signed bytes
 * are then read through GetSignedPdfStream. OpenStamper, CloseStamper and GetStampedPdf form a
 * separate incremental path into memory. All reading methods share the one reader, and the
 * revision queries need that reader to be a PdfReaderRevision.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Pki.Pdf;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Pades.Valdeza {
	/// <summary>
	/// Contains all methods related to stamper and reader functionalities.
	/// </summary>
	internal partial class ValdezaPdfHandler {
		private PdfReader reader;
		private PdfStamper stamper;
		private string signatureFieldName;
		/// <summary>
		/// Kept so that GetRangeStream can cut the signed byte ranges out of the exact bytes that
		/// were loaded.
		/// </summary>
		private byte[] originalPdf;
		/// <summary>
		/// Output of the incremental stamper that OpenStamper creates. GetStampedPdf copies it and
		/// Dispose releases it.
		/// </summary>
		private MemoryStream stamperStream;
		/// <summary>
		/// Number of bytes reserved for the CMS by the first GenarateRangeStream call. It stays 0
		/// until then. Finalize rejects a larger CMS and zero-pads a smaller one to this length.
		/// </summary>
		private int signatureSize;

		/// <summary>
		/// Filled by AddMetadata and copied into the document Info only inside
		/// CreateSignatureDictionary, so entries added after that call are not written.
		/// </summary>
		private Dictionary<string, string> customInformation;

		private LazyLoadedValue<bool> hasIccProfile;
		private LazyLoadedValue<PdfAStandards?> pdfAStandard;

		/// <summary>
		/// Caches GetDss results per field name. A null name is stored under string.Empty, so null
		/// and an empty name share one entry.
		/// </summary>
		private Dictionary<string, Dss> dsses = new Dictionary<string, Dss>();
		/// <summary>
		/// Set by CreateSignatureDictionary when the requested field name matches an existing blank
		/// signature field. SetVisibleSignature then passes that name to PdfVisualHandler.
		/// </summary>
		private string fulfillBlankSignatureName;
		/// <summary>
		/// Built from the reader on the first getDssStore call and reused after that.
		/// </summary>
		private DssStore dssStore;

		public ValdezaPdfHandler() {
			this.customInformation = new Dictionary<string, string>();
		}

		/// <summary>
		/// Gets the reader object.
		/// </summary>
		internal PdfReader Reader {
			get { return reader; }
		}

		/// <summary>
		/// Returns null until a stamper exists. Most callers dereference the result, so they must
		/// run after CreateSignatureDictionary or OpenStamper.
		/// </summary>
		private PdfSignatureAppearance getSignatureAppearance() {
			return stamper?.SignatureAppearance;
		}

		/// <summary>
		/// The cast holds once CreateSignatureDictionary has assigned a PdfSignature to the
		/// appearance.
		/// </summary>
		private PdfSignature getCryptoDictionary() {
			return (PdfSignature) getSignatureAppearance().CryptoDictionary;
		}

		private DssStore getDssStore() {
			if (dssStore == null) {
				dssStore = PdfObjectsEncoder.CreateDssStore(reader);
			}

			return dssStore;
		}

		#region CustomPropertyLink

		public bool CanHandleDss {
			get { return true; }
		}

		public bool CanHandleVisualRepresentation {
			get { return true; }
		}
		#endregion

		/// <summary>
		/// Load a pdf document as a byte array.
		/// </summary>
		/// <param name="pdf">A document in a byte array.</param>
		public void SetPdf(byte[] pdf, bool mustBuildReaderForMetadata = false, bool useReaderRevision = false) {
			// Metadata mode takes precedence over revision mode. Only a PdfReaderRevision supports
			// GetAnnotations, GetPdfXReferences and the other revision queries. An iTextSharp
			// exception that the mapper recognizes is replaced by the mapped exception; any other
			// is rethrown with its stack intact.
			this.originalPdf = pdf;
			try {
				if (mustBuildReaderForMetadata) {
					reader = new iTextSharp.text.pdf.PdfReader(new iTextSharp.text.pdf.RandomAccessFileOrArray(pdf), null);
					return;
				}

				if (useReaderRevision) {
					reader = new PdfReaderRevision(pdf);
					return;
				}

				reader = new iTextSharp.text.pdf.PdfReader(pdf);
			} catch (Exception e) {
				Exception pkiException;
				if (PdfContext.TryMapITextSharpException(e, out pkiException)) {
					throw pkiException;
				}
				throw;
			}
		}

		/// <summary>
		/// Gets the number of pages in the open pdf.
		/// </summary>
		/// <returns>Total pages number</returns>
		public int GetPdfPagesCount() {
			return reader.NumberOfPages;
		}

		internal void OpenStamper() {
			try {
				stamperStream = new MemoryStream();
				// Append mode with version '\0' writes an incremental update after the original
				// bytes into stamperStream, instead of rewriting the file.
				stamper = new iTextSharp.text.pdf.PdfStamper(reader, this.stamperStream, '\0', true);
				stamper.SetImmutableMetadata(IsPdfA);
			} catch (Exception e) {
				Exception pkiException;
				if (PdfContext.TryMapITextSharpException(e, out pkiException)) {
					throw pkiException;
				}
				throw;
			}
		}

		public void AddMetadata(string key, string value) {
			this.customInformation[key] = value;
		}

		/// <summary>
		/// Creates a signature dictionary in the open document.
		/// </summary>
		/// <param name="padesFilters">The filter type which must be used on the creation of the signature dictionary.</param>
		/// <param name="subfilter">The subfilter type which must be used on the creation of the signature dictionary.</param>
		public void CreateSignatureDictionary(PadesFilters padesFilters, PadesSubFilters subfilter = PadesSubFilters.EtsiCadesDetached) {
			PdfName filter;
			PdfName subffilter;

			try {
				// The stamper's final output goes to a DummyStream that only counts bytes. The
				// signed document is taken from the appearance's Sigout instead, as
				// GenarateRangeStream and GetSignedPdfStream do. Append mode keeps the original
				// bytes as an earlier revision.
				this.stamper = iTextSharp.text.pdf.PdfStamper.CreateSignature(this.reader, new DummyStream(), '\0', null, true);
				// Sets the version written by this stamper to 1.7.
				this.stamper.Writer.SetPdfVersion(iTextSharp.text.pdf.PdfWriter.PdfVersion17);
				this.stamper.SetImmutableMetadata(IsPdfA);
			} catch (Exception e) {
				Exception pkiException;
				if (PdfContext.TryMapITextSharpException(e, out pkiException)) {
					throw pkiException;
				}
				throw;
			}

			// An unknown filter falls back to Adobe.PPKLite, and an unknown subfilter below falls
			// back to ETSI.CAdES.detached.
			switch (padesFilters) {
				case PadesFilters.AdobePPKLite:
					filter = PdfName.AdobePpklite;
					break;
				case PadesFilters.AdobePPKMS:
					filter = PdfName.AdobePpkms;
					break;
				case PadesFilters.VerisignPPKVS:
					filter = PdfName.VerisignPpkvs;
					break;
				case PadesFilters.PbadPades:
					filter = new PdfName("PBAD.PADES");
					break;
				default:
					filter = PdfName.AdobePpklite;
					break;
			}

			switch (subfilter) {
				case PadesSubFilters.EtsiCadesDetached:
					subffilter = ZPdfName.ETSI_CADES_DETACHED;
					break;
				case PadesSubFilters.AdbePkcs7Detached:
					subffilter = PdfName.AdbePkcs7Detached;
					break;
				case PadesSubFilters.PbadPades:
					subffilter = new PdfName("PBAD.PADES");
					break;
				case PadesSubFilters.EtsiRfc3161:
					subffilter = ZPdfName.ETSI_RFC3161;
					break;
				default:
					subffilter = ZPdfName.ETSI_CADES_DETACHED;
					break;
			}

			try {
				// If this lookup fails, the error is only logged and fulfillBlankSignatureName
				// stays unset, so signing continues as if no blank field had matched.
				if (signatureFieldName != null && GetBlankSignaturesNames().Contains(signatureFieldName)) {
					fulfillBlankSignatureName = signatureFieldName;
				}
			} catch (Exception e) {
				Logger.Warning(e, "Ignorando campo em branco cujo nome é idêntico ao nome informado para o campo da nova assinatura.");
			}
			this.getSignatureAppearance().CryptoDictionary = new PdfSignature(filter, subffilter);

			// MoreInfo starts from the existing Info dictionary so its entries survive, and then
			// only the keys given to AddMetadata are overwritten. For example, Info holding Title
			// plus a custom Author yields both entries.
			if (customInformation.Any()) {
				if (this.stamper.MoreInfo == null) {
					this.stamper.MoreInfo = reader.Info ?? new System.util.NullValueDictionary<string, string>();
				}

				var customInformationKeys = this.customInformation.Keys.ToList();
				customInformationKeys.ForEach(
					i => {
						this.stamper.MoreInfo[i] = this.customInformation[i];
					}
				);
			}

			// With the RFC 3161 subfilter the dictionary is given the type DocTimeStamp, so the
			// new field is a document timestamp rather than a signature.
			if (subfilter == PadesSubFilters.EtsiRfc3161) {
				this.getSignatureAppearance().CryptoDictionary.Put(PdfName.TYPE, ZPdfName.DOCTIMESTAMP);
			}
		}

		public void SetCertificationLevel(PadesCertificationLevel certificationLevel) {
			// Certification is applied only when the document has no signature fields yet. The
			// levels map to P = 1, 2 and 3, the same numbers that GetSignerCertificationLevel
			// decodes. NotCertified and unknown values leave the appearance unchanged.
			var signatures = PdfObjectsEncoder.GetSignatureFieldNames(reader).ToList();
			if (signatures.ListAny()) {
				return;
			}

			switch (certificationLevel) {
				case PadesCertificationLevel.CertifiedFormFilling:
					getSignatureAppearance().CertificationLevel = 2;
					break;
				case PadesCertificationLevel.CertifiedFormFillingAndAnnotations:
					getSignatureAppearance().CertificationLevel = 3;
					break;
				case PadesCertificationLevel.CertifiedNoChangesAllowed:
					getSignatureAppearance().CertificationLevel = 1;
					break;
				case PadesCertificationLevel.NotCertified:
				default:
					return;
			}
		}

		public void SetDeveloperExtensions(List<PdfDeveloperExtension> extensions) {
			foreach (PdfDeveloperExtension extension in extensions) {
				// Needs the stamper, so call it after CreateSignatureDictionary or OpenStamper.
				stamper.Writer.AddDeveloperExtension(extension.ITextSharpExtension);
			}
		}

		/// <summary>
		/// Sets the name of the signature field.
		/// </summary>
		/// <param name="signatureFieldName">Name of the signature field.</param>
		public void SetSignatureFieldName(string signatureFieldName) {
			this.signatureFieldName = signatureFieldName;
		}

		/// <summary>
		/// Generates a stream over the byte range covered by the signature.
		/// </summary>
		public Stream GenarateRangeStream(int size) {
			// PreClose runs only once. Later calls ignore size and reuse the range fixed by the
			// first call. The Contents placeholder is reserved as hex with its delimiters, size *
			// 2 + 2 characters; for size 8192 that is 16386.
			if (!getSignatureAppearance().IsPreClosed()) {
				this.signatureSize = size;

				var exc = new System.util.NullValueDictionary<iTextSharp.text.pdf.PdfName, int>();
				exc.Add(iTextSharp.text.pdf.PdfName.Contents, size * 2 + 2);
				this.getSignatureAppearance().PreClose(exc);
			}

			// The stream exposes only the ByteRange segments of Sigout, which are the bytes the
			// CMS must cover.
			var dataRange = this.GetCurrentByteRange();
			return new SegmentedMemoryStream(getSignatureAppearance().Sigout.Stream, dataRange);
		}

		/// <summary>
		/// Closes the signing PDF document.
		/// </summary>
		public void Finalize(byte[] p7s) {
			// GenarateRangeStream must run first. While signatureSize is still 0, any non-empty
			// CMS is rejected.
			if (p7s.Length > this.signatureSize) {
				throw new Exception(string.Format("O tamanho calculado para a assinatura foi de {0} bytes, mas o CMS calculado tem {1} bytes", this.signatureSize, p7s.Length));
			}

			var dic = new PdfDictionary();
			// The CMS is zero-padded to exactly the reserved length so that its hex form fills the
			// placeholder. For example, 8192 reserved bytes and a 7000-byte CMS leave 1192
			// trailing zero bytes.
			if (p7s.Length == this.signatureSize) {
				dic.Put(iTextSharp.text.pdf.PdfName.Contents, new PdfString(p7s).SetHexWriting(true));
			} else {
				var paddedP7s = new Byte[this.signatureSize];
				Array.Copy(p7s, paddedP7s, p7s.Length);
				dic.Put(iTextSharp.text.pdf.PdfName.Contents, new PdfString(paddedP7s).SetHexWriting(true));
			}

			// Close writes Contents into the reserved slot, and the reader is closed right after.
			this.getSignatureAppearance().Close(dic);
			reader.Close();
		}

		/// <summary>
		/// Generates the data range representing the signature coverage of the file in an array.
		/// </summary>
		/// <returns>Returns the digest data range object.</returns>
		public List<BufferSegment> GetCurrentByteRange() {
			// Range exists only after PreClose, so this gives a result only after
			// GenarateRangeStream has run.
			return PdfObjectsEncoder.DecodeByteRange(this.getSignatureAppearance().Range);
		}

		public void SetSigningDateM(DateTimeOffset signingDateM) {
			// The value is converted to the machine's local time before encoding, so the written
			// offset comes from the local time zone and not from signingDateM.
			getCryptoDictionary().Date = new PdfDate(signingDateM.LocalDateTime);
		}

		public void SetSigningReason(string signingReason) {
			getCryptoDictionary().Reason = signingReason;
		}

		public void SetSigningLocation(string signingLocation) {
			getCryptoDictionary().Location = signingLocation;
		}

		public void SetSignerName(string signerName) {
			getCryptoDictionary().Name = signerName;
		}

		public void SetVisibleSignature(
			PadesVisualRepresentation2 representation,
			DateTimeOffset? signingTime
		) {
			// When a blank field has matched, even a null representation goes through
			// PdfVisualHandler, which receives that field's name.
			if (representation == null && fulfillBlankSignatureName == null) {
				// invisible signature, the field name is automatically assigned.
				getSignatureAppearance().SetVisibleSignature(new Rectangle(0, 0, 0, 0), 1, signatureFieldName);
				return;
			}

			var visualHandler = new PdfVisualHandler(stamper, signatureFieldName, representation, signingTime, IsPdfA) {
				FulfillBlankSignatureName = fulfillBlankSignatureName
			};
			visualHandler.Apply();
		}

		public string GetSignatureFieldName() {
			return getSignatureAppearance().FieldName;
		}

		public void AddToDss(IEnumerable<DssEntry> entries) {
			PdfObjectsEncoder.AddToDss(stamper, entries);
		}

		public MemoryStream GetSignedPdfStream() {
			// Both steps are null-conditional, so this returns null before a signature stamper
			// exists; Dispose relies on that.
			return getSignatureAppearance()?.Sigout?.Stream;
		}

		public byte[] GetStampedPdf() {
			// MemoryStream.ToArray still works after the stream has been closed by CloseStamper.
			return stamperStream.ToArray();
		}

		/// <summary>
		/// Gets all signature informations from all signatures in the document.
		/// </summary>
		/// <returns>A list with the information of each signature that could be read.</returns>
		public List<PadesSignerInfo> GetSigners() {
			// A field whose signature cannot be opened is logged and skipped, so the result can
			// hold fewer entries than there are signature fields.
			var signers = new List<PadesSignerInfo>();

			var signatureFieldNames = PdfObjectsEncoder.GetSignatureFieldNames(reader);
			foreach (string name in signatureFieldNames) {
				try {
					var signer = this.getSigner(name);
					signers.Add(signer);
				} catch (Exception e) {
					Logger.Warning(e, "A assinatura mais recente pode ser inválida, considere verificar o documento como um todo.");
				}
			}
			return signers;
		}

		private PadesSignerInfo getSigner(string signatureFieldName) {
			var sigDictionary = reader.AcroFields.GetSignatureDictionary(signatureFieldName);
			// Contents is read as raw bytes and opened as a CAdES signature. A missing /M leaves
			// SigningTime null, and a missing ReadNumber or ReadOffset becomes -1.
			var p7sContent = (PdfString) PdfReader.GetPdfObject(sigDictionary.Get(PdfName.Contents));

			var communicatedSigningTimestamp = (PdfString) sigDictionary.Get(PdfName.M);
			DateTime? parsedSigningTimestamp = null;
			if (communicatedSigningTimestamp != null) {
				parsedSigningTimestamp = PdfDate.Decode(communicatedSigningTimestamp.ToString());
			}

			var reason = sigDictionary.Get(PdfName.Reason) as PdfString;
			var reasonStr = reason?.ToString();
			var location = sigDictionary.GetAsString(PdfName.Location)?.ToUnicodeString();
			var padesCertificationLevel = GetSignerCertificationLevel(sigDictionary);
			var byteRange = PdfObjectsEncoder.GetByteRange(sigDictionary, signatureFieldName);

			return new PadesSignerInfo(this, signatureFieldName) {
				Signature = Cades.CadesSignature.OpenInternal(p7sContent.GetOriginalBytes(), true),
				SigningTime = parsedSigningTimestamp == null
					? null
					: (DateTimeOffset) parsedSigningTimestamp,
				CertificationLevel = padesCertificationLevel,
				Reason = reasonStr,
				Location = location,
				ReadNumber = sigDictionary.ReadNumber ?? -1,
				ReadOffset = sigDictionary.ReadOffset ?? -1,
				ByteRange = byteRange
			};
		}

		internal PadesVisualRepresentationInfo GetVisualRepresentationInfo(string signatureFieldName) {
			return PdfObjectsEncoder.GetVisualRepresentationInfo(reader, signatureFieldName);
		}

		internal PadesCertificationLevel GetSignerCertificationLevel(PdfDictionary signatureFieldDict) {
			// Reads P from the TransformParams of the first Reference entry, and 1, 2 and 3 map to
			// the certification levels. A missing entry, any other number or any exception gives
			// NotCertified.
			var padesCertificationLevel = PadesCertificationLevel.NotCertified;
			try {
				var tmpRef = signatureFieldDict.Get(PdfName.Reference) as PdfArray;
				if (tmpRef != null && tmpRef.Size > 0) {
					var pdfDictionary = tmpRef[0] as PdfDictionary;
					var tmpTransformParams = pdfDictionary?.Get(PdfName.Transformparams) as PdfDictionary;
					if (tmpTransformParams != null && tmpTransformParams.Contains(PdfName.P)) {
						int tmpNum;
						if (int.TryParse(tmpTransformParams.Get(PdfName.P)?.ToString(), out tmpNum)) {
							switch (tmpNum) {
								case 1:
									padesCertificationLevel = PadesCertificationLevel.CertifiedNoChangesAllowed;
									break;
								case 2:
									padesCertificationLevel = PadesCertificationLevel.CertifiedFormFilling;
									break;
								case 3:
									padesCertificationLevel = PadesCertificationLevel.CertifiedFormFillingAndAnnotations;
									break;
							}
						}
					}
				}
			} catch {
				// ignored
			}
			return padesCertificationLevel;
		}

		public List<string> GetBlankSignaturesNames() {
			return reader.AcroFields.GetBlankSignatureNames().Cast<string>().ToList();
		}

		public SegmentedMemoryBuffer GetRangeStream(string signatureFieldName) {
			// The segments are cut from the originally loaded bytes, offset by reader.StartOffset,
			// and not from any stamped output.
			var byteRange = PdfObjectsEncoder.GetByteRange(reader, signatureFieldName);
			return new SegmentedMemoryBuffer(
				this.originalPdf,
				reader.StartOffset,
				byteRange
			);
		}

		public IDictionary<string, string> GetMetadata() {
			return reader.GetMetadata();
		}

		public Dss GetDss(string signatureFieldName = null) {
			string key = signatureFieldName ?? string.Empty;

			Dss result;
			bool found = dsses.TryGetValue(key, out result);
			if (found) {
				return result;
			}

			result = PdfObjectsEncoder.ExtractDss(getDssStore(), reader, signatureFieldName);
			dsses.Add(key, result);
			return result;
		}

		public bool HasDss() {
			return PdfObjectsEncoder.HasDss(reader);
		}

		internal Dictionary<string, bool> HasDssEntries(IEnumerable<string> entries) {
			return PdfObjectsEncoder.HasDssEntries(reader, entries);
		}

		public bool HasVri(string signatureFieldName) {
			return PdfObjectsEncoder.HasVri(reader, signatureFieldName);
		}

		internal Dictionary<string, bool> HasVriEntries(string signatureFieldName, IEnumerable<string> entries) {
			return PdfObjectsEncoder.HasVriEntries(reader, signatureFieldName, entries);
		}

		internal bool IsPdfA {
			// Decides the SetImmutableMetadata call on both stampers and the value passed to
			// PdfVisualHandler.
			get { return this.GetPdfAStandard().HasValue; }
		}

		public Version StandardVersion {
			get { return new Version(3, 2); }
		}

		/// <summary>
		/// Gets the pdf version of the open file.
		/// </summary>
		internal Version GetPdfVersion() {
			// reader.PdfVersion holds only the minor digit. The characters '2' to '7' give 1.2 to
			// 1.7, and any other character yields null.
			switch (reader.PdfVersion) {
				case '2':
					return new Version(1, 2);
				case '3':
					return new Version(1, 3);
				case '4':
					return new Version(1, 4);
				case '5':
					return new Version(1, 5);
				case '6':
					return new Version(1, 6);
				case '7':
					return new Version(1, 7);
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets all inherited and direct annotations of the pdf revisions.
		/// </summary>
		/// <returns>List of signature annotation encapsulated object.</returns>
		public List<PkiPdfAnnotation> GetAnnotations() {
			// Walks every revision element and keeps the dictionaries whose /Type is /Annot. One
			// that fails to convert is logged and left out.
			var readerRevision = this.getReaderRevision();
			var result = new List<PkiPdfAnnotation>();
			foreach (var xrefElement in readerRevision.RevisionElements) {
				var pdfDictionary = xrefElement.PdfObject as PdfDictionary;
				if (pdfDictionary == null) {
					continue;
				}

				if (!(pdfDictionary.GetAsName(PdfName.TYPE)?.Equals(PdfName.Annot) ?? false)) {
					continue;
				}

				try {
					result.Add(new PkiPdfAnnotation(pdfDictionary));
				} catch (Exception e) {
					Logger.Error(e, $"Não foi possível converter o seguinte PdfObject: {xrefElement.Number} {xrefElement.Offset}");
				}
			}

			return result;
		}

		/// <summary>
		/// Gets all cross reference dictionaries of the pdf document revisions.
		/// </summary>
		/// <returns>A sorted list of cross references dictionaries.</returns>
		public Dictionary<int, List<XRefElement>> GetPdfXReferences() {
			return this.getReaderRevision().XReferences;
		}

		internal IEnumerable<PkiPdfObjectRevision> GetPdfObjects() {
			// Flattens all cross-reference lists, drops entries that have no object or are stored
			// inside an object stream, and orders the rest by file offset.
			return this.getReaderRevision()
				.XReferences.SelectMany(i => i.Value)
				.Where(i => i.PdfObject != null && !i.IsFromStream)
				.OrderBy(i => i.Offset)
				.Select(i => new PkiPdfObjectRevision(i.PdfObject));
		}

		internal Dictionary<int, List<PkiPdfPage>> GetPagesRevisionsDictionary() {
			var result = new Dictionary<int, List<PkiPdfPage>>();
			foreach (var xrefElement in this.getReaderRevision().RevisionElements) {
				var pdfDictionary = xrefElement.PdfObject as PdfDictionary;
				if (pdfDictionary == null) {
					continue;
				}

				if (!(pdfDictionary.GetAsName(PdfName.TYPE)?.Equals(PdfName.Page) ?? false)) {
					continue;
				}

				// Page dictionaries are grouped by object number, so each list gathers every
				// dictionary found for that number, in RevisionElements order.
				if (!result.TryGetValue(xrefElement.Number, out var pdfPages)) {
					pdfPages = new List<PkiPdfPage>();
					result.Add(xrefElement.Number, pdfPages);
				}

				var pdfPage = new PkiPdfPage(xrefElement.PdfObject as PdfDictionary);
				pdfPages.Add(pdfPage);
			}

			return result;
		}

		internal List<PkiPdfPagesControl> GetPagesControlRevisionsDictionary() {
			var result = new List<PkiPdfPagesControl>();
			foreach (var xrefElement in this.getReaderRevision().RevisionElements) {
				var pdfDictionary = xrefElement.PdfObject as PdfDictionary;
				if (pdfDictionary == null) {
					continue;
				}

				if (!(pdfDictionary.GetAsName(PdfName.TYPE)?.Equals(PdfName.Pages) ?? false)) {
					continue;
				}

				// Only /Pages nodes that carry /Kids are kept, and the result is a flat list.
				if (!pdfDictionary.Contains(PdfName.Kids)) {
					continue;
				}

				var pdfPagesControl = new PkiPdfPagesControl(xrefElement.PdfObject as PdfDictionary);
				result.Add(pdfPagesControl);
			}

			return result;
		}

		internal string DumpPdfObjects() {
			return PdfObjectsEncoder.DumpPdfObjects(this.getReaderRevision());
		}

		public void CloseStamper() {
			// Closing the stamper writes the incremental update into stamperStream, which
			// GetStampedPdf reads afterwards.
			stamper.Close();
			reader.Close();
		}

		public void Dispose() {
			// Either stream may be null depending on which path was used, hence the
			// null-conditional calls.
			GetSignedPdfStream()?.Dispose();
			this.stamperStream?.Dispose();
		}

		private PdfReaderRevision getReaderRevision() {
			var pdfReaderRevision = reader as PdfReaderRevision;
			// Revision queries need SetPdf to have been called with useReaderRevision and without
			// mustBuildReaderForMetadata.
			if (pdfReaderRevision == null) {
				throw new Exception("O leitor de revisões (PdfReaderRevision), é necessário para o processamento.");
			}

			return pdfReaderRevision;
		}

		private bool discoverHasIccProfile() {
			return PdfObjectsEncoder.GetHasIccProfile(reader);
		}

		private PdfAStandards? discoverPdfAStandard() {
			return PdfObjectsEncoder.GetPdfAStandard(reader);
		}

		/// <summary>
		/// Write-only sink that counts bytes without storing them. Position and Length track what
		/// the stamper has written.
		/// </summary>
		private class DummyStream : Stream {
			public override bool CanRead {
				get { return false; }
			}

			public override bool CanSeek {
				get { return false; }
			}

			public override bool CanWrite {
				get { return true; }
			}

			public override long Length {
				get { return length; }
			}

			public override long Position {
				get { return position; }
				set { position = value; }
			}

			public override void Flush() {
				// do nothing
			}

			public override int Read(byte[] buffer, int offset, int count) {
				throw new NotSupportedException();
			}

			public override long Seek(long offset, SeekOrigin origin) {
				// Works out the new position from the origin. For example, length 100 with
				// Seek(10, SeekOrigin.End) gives 110.
				return position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? position + offset : length + offset;
			}

			public override void SetLength(long value) {
				length = value;
			}

			public override void Write(byte[] buffer, int offset, int count) {
				// Advances both counters by count and keeps no data.
				this.position += count;
				length += count;
			}

			private long position;
			private long length;
		}
	}
}
