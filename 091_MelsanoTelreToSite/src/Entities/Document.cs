using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// Represents a loose document that will be signed.
	/// </summary>
	[EntityTypeConfiguration(typeof(DocumentEntityTypeConfiguration))]
	public class Document
	{
		/// <summary>
		/// Document ID.
		/// </summary>
		[Key]
		public Guid Id { get; set; }

		/// <summary>
		/// ID of the subscription that this document belongs to.
		/// </summary>
		public Guid SubscriptionId { get; set; }
		/// <summary>
		/// Subscription that this document belongs to.
		/// </summary>
		public Subscription Subscription { get; set; }

		/// <summary>
		/// Associated subscription specifier.
		/// </summary>
		[NotMapped]
		public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

		/// <summary>
		/// An identifier for the document, unique in the subscription.
		/// Optional.
		/// </summary>
		public DocumentKey Key { get; set; }

		/// <summary>
		/// The content-type of the original file.
		/// </summary>
		[Required]
		[MaxLength(50)]
		public string ContentType { get; set; }

		/// <summary>
		/// The file name of the original file.
		/// </summary>
		[Required]
		[MaxLength(200)]
		public string FileName { get; set; }

		/// <summary>
		/// The length of the original file in bytes.
		/// </summary>
		public long Length { get; set; }

		/// <summary>
		/// Type of document that was submitted for upload.
		/// </summary>
		[NotMapped]
		public SignatureTypes SignatureType { get; set; }

		/// <summary>
		/// Coded representation of property SignatureType.
		/// </summary>
		[Required]
		[MaxLength(1)]
		public string SignatureTypeCode
		{
			// SignatureType is not mapped; this one-character code is the stored form. The getter
			// encodes and the setter decodes through EnumEncoding, so codes for existing values
			// must not change.
			get => EnumEncoding.GetCode(SignatureType);
			set => SignatureType = EnumEncoding.GetValue<SignatureTypes>(value);
		}

		/// <summary>
		/// UTC date this document's signature was completed, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// UTC date this document's signature was completed.
		/// </summary>
		public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// UTC date after which the document is considered expired, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset? AvailableUntil { get; set; }

		/// <summary>
		/// UTC date after which the document is considered expired.
		/// </summary>
		public DateTime? AvailableUntilUtc { get => AvailableUntil?.UtcDateTime; set => AvailableUntil = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

		/// <summary>
		/// ID of the last signature realized on this document, if any.
		/// </summary>
		/// <remarks>
		/// This property is configured for ConcurrencyCheck, so that attachments are not 
		/// overwritten accidentally by external signers, in race-conditions.
		/// </remarks>
		[ConcurrencyCheck]
		public Guid? LastSignatureId { get; set; }
		/// <summary>
		/// Last signature realized on this document, if any.
		/// </summary>
		public Signature LastSignature { get; set; }

		/// <summary>
		/// Flag indicating whether this document has been signed or not.
		/// </summary>
		[NotMapped]
		public bool IsSigned => LastSignatureId.HasValue;

		/// <summary>
		/// Length in bytes of signed version of this document, if any.
		/// </summary>
		public long SignedFileLength { get; set; }

		/// <summary>
		/// Signer models version of this document. Default is 0.
		/// </summary>
		public int SignerModelsVersion { get; set; }

		/// <summary>
		/// Length in bytes of marked version of this document, if any.
		/// </summary>
		public long? MarkedFileLength { get; set; }

		/// <summary>
		/// Hash of marked version of this document, in hex, if any.
		/// </summary>
		[MaxLength(64)]
		public string MarkedFileDigest { get; set; }

		/// <summary>
		/// Flag indicating whether this signer model has a marked version or not.
		/// </summary>
		[NotMapped]
		public bool HasMarkedFile => MarkedFileLength.HasValue;

		/// <summary>
		/// All signatures that have been aggregated to this document.
		/// </summary>
		public List<Signature> Signatures { get; set; }

		/// <summary>
		/// Key/value pairs of metadata associated with this document, if any.
		/// </summary>
		public List<DocumentMetadata> Metadata { get; set; }

		/// <summary>
		/// Options to use when applying the PDF signature, if applicable.
		/// </summary>
		[NotMapped]
		public PdfSignatureOptions PdfSignatureOptions { get; set; }

		/// <summary>
		/// JSON representation of property PdfSignatureOptions, for storage in database.
		/// </summary>
		public string PdfSignatureOptionsJson
		{
			// No options means a null column, not the JSON text "null".
			get => PdfSignatureOptions != null ? JsonConvert.SerializeObject(PdfSignatureOptions) : null;
			// Null and empty strings both read back as no options; any other text must be valid
			// JSON for PdfSignatureOptions, or loading the row throws.
			set => PdfSignatureOptions = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<PdfSignatureOptions>(value) : null;
		}

		/// <summary>
		/// SHA-256 hash of PDF signature visual representation image, if applicable.
		/// </summary>
		[MaxLength(Constants.ThumbprintStrLength)]
		public string PdfSignatureVisualRepImageThumbprint { get; set; }

        /// <summary>
        /// Options to use when applying the CMS signature, if applicable.
        /// </summary>
        [NotMapped]
        public CmsSignatureOptions CmsSignatureOptions { get; set; }

        /// <summary>
        /// JSON representation of property CmsSignatureOptions, for storage in database.
        /// </summary>
        public string CmsSignatureOptionsJson
        {
            // Same storage rule as the PDF options: null options give a null column.
            get => CmsSignatureOptions != null ? JsonConvert.SerializeObject(CmsSignatureOptions) : null;
            // Empty or null column means no CMS options, which also makes IsCmsSignatureDetached
            // false.
            set => CmsSignatureOptions = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<CmsSignatureOptions>(value) : null;
        }

		/// <summary>
		/// Flag indicating whether this document has a detached CMS signature or not.
		/// </summary>
        [NotMapped]
		public bool IsCmsSignatureDetached => CmsSignatureOptions?.Detached ?? false;

		/// <summary>
		/// Content type to use when serving the signed file.
		/// </summary>
		public string SignedFileContentType
		{
			get
			{
				string contentType;
				// Only the three listed signature types have a signed-file content type. Any other
				// type throws NotImplementedException, so adding a signature type requires a case
				// here.
				switch (SignatureType)
				{
					case SignatureTypes.Pades:
						contentType = "application/pdf";
						break;

					case SignatureTypes.Cades:
						contentType = "application/pkcs7-signature";
						break;

					case SignatureTypes.Xml:
						contentType = "application/xml";
						break;

					default:
						throw new NotImplementedException();
				}
				return contentType;
			}
		}

		/// <summary>
		/// File name to use when serving the signed file.
		/// </summary>
		public string SignedFileName
		{
			get
			{
				string fileName;
				switch (SignatureType)
				{
					case SignatureTypes.Cades:
						// A CAdES result is served with ".p7s" appended to the original name, for
						// example "contract.pdf" becomes "contract.pdf.p7s". Every other type
						// keeps the original file name.
						fileName = FileName + ".p7s";
						break;

					default:
						fileName = FileName;
						break;
				}
				return fileName;
			}
		}

		/// <summary>
		/// Convenience method that throws an ApiException if the document has not been signed yet.
		/// </summary>
		public void EnsureSigned()
		{
			// Signed status comes only from LastSignatureId being set, not from the Signatures
			// list or SignedFileLength.
			if (!IsSigned)
			{
				throw new ApiException(ErrorCodesV2.DocumentNotSigned, $"The document {Id} has not been signed");
			}
		}

		/// <summary>
		/// Convenience method that throws an ApiException if the document has not been marked yet.
		/// </summary>
		public void EnsureHasMarkedFile()
		{
			// Marked status comes only from MarkedFileLength having a value. A digest without a
			// length does not count.
			if (!HasMarkedFile)
			{
				throw new ApiException(ErrorCodesV2.DocumentIsNotMarked, $"The document {Id} does not have a marked version");
			}
		}

		/// <summary>
		/// Gets a data container with fields Type, Pdf and Cms populated from the associated SignatureOptions object.
		/// </summary>
		public SignatureOptionsData GetSignatureOptionsData()
        {
			// The option objects are passed by reference, not copied, so changes made through the
			// returned container are seen by this document.
			return new SignatureOptionsData()
			{
                Type = SignatureType,
                Pdf = PdfSignatureOptions,
                Cms = CmsSignatureOptions,
                PdfVisualRepImageThumbprint = PdfSignatureVisualRepImageThumbprint
            };
        }
    }
}
