/*
 * Stored record of a certificate authority. Enum, TimeSpan, algorithm and date values live in
 * NotMapped properties. Each is paired with a mapped primitive, such as a code, a count of
 * seconds, a name or a UTC DateTime, whose getter and setter convert to and from it. EF persists
 * the primitives while the rest of the code works with the richer types. Setting Name also
 * recomputes NormalizedName.
 */
using Melsano.Amplia.Api;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Melsano.Amplia.Site.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Amplia.Site.Entities
{
	public class CA
	{
		private string name;


		public Guid Id { get; set; }

		public Guid? RepositoryId { get; set; }

		public Guid KeyId { get; set; }
		public SigningKey Key { get; set; }

		public Guid? CertificateId { get; set; }
		public Certificate Certificate { get; set; }

		[NotMapped]
		public CertificateKinds Kind { get; set; }

		[Required, MaxLength(2)]
		public string KindCode { get => EnumEncoding.GetCode(Kind); set => Kind = EnumEncoding.GetValue<CertificateKinds>(value); }

		[Required, MaxLength(50)]
		public string Name { get => name;
			// NormalizedName is kept in step with every assignment. A null name gives a null
			// normalized name.
			set { name = value; NormalizedName = value?.DbNormalize(); }
		}

		[MaxLength(50)]
		public string NormalizedName { get; private set; }

		[NotMapped]
		public string RepositoryName => Util.NormalizeCARepositoryName(Name);

		[NotMapped]
		public string CACertFileName => RepositoryName + (CertificateChainType == CertificateChainTypes.PKCS7 ? ".p7b" : ".cer");

		[Required, MaxLength(200)]
		public string SubjectName { get; set; }

		public List<Certificate> Certificates { get; set; }

		public List<Crl> Crls { get; set; }

		public List<Order> Orders { get; set; }

		[NotMapped]
		public TimeSpan CrlIssueValidity { get; set; }

		/// <summary>
		/// The int cast truncates fractional seconds, so a validity of 90.7 seconds is stored and
		/// read back as 90.
		/// </summary>
		public int CrlIssueValiditySeconds { get => (int)CrlIssueValidity.TotalSeconds; set => CrlIssueValidity = TimeSpan.FromSeconds(value); }

		[NotMapped]
		public TimeSpan CrlIssuePeriod { get; set; }

		public int CrlIssuePeriodSeconds { get => (int)CrlIssuePeriod.TotalSeconds; set => CrlIssuePeriod = TimeSpan.FromSeconds(value); }

		public bool IsFinal { get; set; }

		public int InitialCrlNumber { get; set; }

		public int InitialCertificateNumber { get; set; }

		public int ContentLength { get; set; }
		[Required, MaxLength(32)]
		public string ContentDigest { get; set; }

		/// <summary>
		/// Copies the length and digest of the CA's stored content onto this record.
		/// </summary>
		public void SetContentInfo(ContentInfo contentInfo)
		{
			ContentLength = contentInfo.Length;
			ContentDigest = contentInfo.Digest;
		}

		public bool IsActive { get; set; }

		[NotMapped]
		public DateTimeOffset? CrlIssueJobExpiresOn { get; set; }
		/// <summary>
		/// Stored as a UTC DateTime. Reading it back builds an offset of zero, so the instant is
		/// kept but the original offset is not.
		/// </summary>
		public DateTime? CrlIssueJobExpiresOnUtc { get => CrlIssueJobExpiresOn?.UtcDateTime; set => CrlIssueJobExpiresOn = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }


		public int? LatestCrlId { get; set; }
		public Crl LatestCrl { get; set; }


		[NotMapped]
		public DigestAlgorithm DigestAlgorithm { get; set; }

		[MaxLength(10)]
		public string DigestAlgorithmName { get => DigestAlgorithm?.Name; set => DigestAlgorithm = !string.IsNullOrEmpty(value) ? DigestAlgorithm.GetInstanceByName(value) : null; }

		[NotMapped]
		public CertificateChainTypes CertificateChainType { get; set; }

		[Required]
		[MaxLength(3)]
		public string CertificateChainTypeCode { get => EnumEncoding.GetCode(CertificateChainType); set => CertificateChainType = EnumEncoding.GetValue<CertificateChainTypes>(value); }
	}
}
