using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Represents a certificate that was used in signatures.
    /// </summary>
    public class Certificate
	{
		/// <summary>
		/// Max length of property Email.
		/// </summary>
		public const int EmailMaxLength = 200;

		/// <summary>
		/// Max length of property Subject.
		/// </summary>
		public const int SubjectMaxLength = 200;

		/// <summary>
		/// Max length of property SubjectIdentifier.
		/// </summary>
		public const int SubjectIdentifierMaxLength = 20;

		/// <summary>
		/// Max length of property Issuer.
		/// </summary>
		public const int IssuerMaxLength = 200;

		/// <summary>
		/// Max length of properties SubjectDN and IssuerDN.
		/// </summary>
		public const int DistinguishedNameMaxLength = 1024;

		/// <summary>
		/// Max length of property Organization.
		/// </summary>
		public const int OrganizationMaxLength = 200;

		/// <summary>
		/// Max length of property OrganizationIdentifier.
		/// </summary>
		public const int OrganizationIdentifierMaxLength = 20;

		/// <summary>
		/// Certificate ID.
		/// </summary>
		[Key]
		public Guid Id { get; set; }

		/// <summary>
		/// SHA-1 of the certificate, in hex.
		/// </summary>
		[Required]
		[MaxLength(40)]
		public string ThumbprintSha1 { get; set; }

		/// <summary>
		/// SHA-256 of the certificate, in hex.
		/// </summary>
		[Required]
		[MaxLength(64)]
		public string ThumbprintSha256 { get; set; }

		/// <summary>
		/// Common name of the subject.
		/// </summary>
		[Required]
		[MaxLength(SubjectMaxLength)]
		public string Subject { get; set; }

		/// <summary>
		/// Subject identifier (CPF in brazil), if available.
		/// </summary>
		[MaxLength(SubjectIdentifierMaxLength)]
		public string SubjectIdentifier { get; set; }

		/// <summary>
		/// Distinguished name of the subject.
		/// </summary>
		[Required]
		[MaxLength(DistinguishedNameMaxLength)]
		public string SubjectDN { get; set; }

		/// <summary>
		/// Common name of the issuer.
		/// </summary>
		[Required]
		[MaxLength(IssuerMaxLength)]
		public string Issuer { get; set; }

		/// <summary>
		/// Distinguished name of the issuer.
		/// </summary>
		[Required]
		[MaxLength(DistinguishedNameMaxLength)]
		public string IssuerDN { get; set; }

		/// <summary>
		/// Email of the subject, if available.
		/// </summary>
		[MaxLength(EmailMaxLength)]
		public string Email { get; set; }

		/// <summary>
		/// Organization of the subject, if available.
		/// </summary>
		[MaxLength(OrganizationMaxLength)]
		public string Organization { get; set; }

		/// <summary>
		/// Organization identifier of the subject (CNPJ in brazil), if available.
		/// </summary>
		[MaxLength(OrganizationIdentifierMaxLength)]
		public string OrganizationIdentifier { get; set; }

		/// <summary>
		/// UTC date when the validity of the certificate start, serialized as a Unix timestamp.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public DateTimeOffset ValidityStart { get; set; }

		/// <summary>
		/// UTC date when the validity of the certificate start.
		/// </summary>
		public DateTime ValidityStartUtc { get => ValidityStart.UtcDateTime; set => ValidityStart = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// UTC date when the validity of the certificate ends, serialized as a Unix timestamp.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public DateTimeOffset ValidityEnd { get; set; }

		/// <summary>
		/// UTC date when the validity of the certificate ends.
		/// </summary>
		public DateTime ValidityEndUtc { get => ValidityEnd.UtcDateTime; set => ValidityEnd = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// Collection of signature occurrences that used this certificate.
		/// </summary>
		public List<Signature> Signatures { get; set; }

		/// <summary>
		/// Collection of signature occurrences that used this certificate.
		/// </summary>
		public List<SignatureSession> SignatureSessions { get; set; }

		/// <summary>
		/// Fills the properties of this instance from the given certificate.
		/// </summary>
		public void FillFrom(PKCertificate certObj)
		{
			// Each text value is cropped to its column's MaxLength, so a long name or DN from the
			// certificate cannot make the save fail on length.
			Subject = certObj.GetSubjectName().Crop(SubjectMaxLength);
			SubjectDN = certObj.SubjectName.ToString().Crop(DistinguishedNameMaxLength);
			SubjectIdentifier = certObj.GetSubjectIdentifier().Crop(SubjectIdentifierMaxLength);
			Issuer = certObj.IssuerDisplayName.Crop(IssuerMaxLength);
			IssuerDN = certObj.IssuerName.ToString().Crop(DistinguishedNameMaxLength);
			Email = certObj.EmailAddress.Crop(EmailMaxLength);
			Organization = certObj.GetOrganizationName().Crop(OrganizationMaxLength);
			OrganizationIdentifier = certObj.GetOrganizationIdentifier().Crop(OrganizationIdentifierMaxLength);
			// Thumbprints are not cropped. Hex of a SHA-1 hash is 20 bytes × 2 = 40 characters,
			// and of SHA-256 is 32 × 2 = 64, exactly matching the columns.
			ThumbprintSha1 = EngineUtil.ConvertToHexString(certObj.ThumbprintSHA1);
			ThumbprintSha256 = EngineUtil.ConvertToHexString(certObj.ThumbprintSHA256);
			// These set the unmapped DateTimeOffset values. Persistence goes through
			// ValidityStartUtc and ValidityEndUtc, which store the UTC instant and read it back
			// with a zero offset.
			ValidityStart = certObj.ValidityStart;
			ValidityEnd = certObj.ValidityEnd;
		}
	}
}
