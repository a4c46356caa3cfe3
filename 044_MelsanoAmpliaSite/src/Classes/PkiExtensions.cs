/*
 * Converts API model values into Melsano.Pki types and adds helpers for CSR signing and
 * certificate policies. The enum mappings throw ApiException with a specific error code on unknown
 * values, so bad input reaches the caller as an API error. GetToSignHash and
 * SetPrecomputedSignature form a two-step flow: first hash the CSR's to-sign bytes, then, once the
 * signature is computed elsewhere, attach it with the same DigestAlgorithmAndValue so the
 * signature algorithm matches the hash.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;
using Melsano.Pki;
using Melsano.Pki.Issuer;

namespace Melsano.Amplia.Site.Classes
{
	public static class PkiExtensions
	{
		public static DigestAlgorithm ToPki(this DigestAlgorithms m)
		{
			return m switch
			{
				DigestAlgorithms.SHA1 => DigestAlgorithm.SHA1,
				DigestAlgorithms.SHA256 => DigestAlgorithm.SHA256,
				DigestAlgorithms.SHA384 => DigestAlgorithm.SHA384,
				DigestAlgorithms.SHA512 => DigestAlgorithm.SHA512,
				_ => throw new ApiException(ErrorCodes.DigestAlgorithmNotSupported, $"Digest algorithm not supported: {m}"),
			};
		}

		public static DigestAlgorithmAndValue ToPki(this DigestAlgorithmAndValueModel m)
		{
			return new DigestAlgorithmAndValue(m.Algorithm.ToPki(), m.Value);
		}

		/// <summary>
		/// Folds each item's parsed flag into one mask with bitwise OR; an empty list gives None,
		/// and repeated items change nothing.
		/// </summary>
		public static KeyUsage ToPki(this IEnumerable<KeyUsages> items)
		{
			var me = KeyUsage.None;
			foreach(var item in items)
				me |= Util.ParseKeyUsage(item);
			return me;
		}

		public static ExtendedKeyUsage ToPki(this IEnumerable<ExtendedKeyUsages> items)
		{
			var me = ExtendedKeyUsage.None;
			foreach(var item in items)
				me |= Util.ParseExtendedKeyUsage(item);
			return me;
		}

		public static QualifiedCertificateType ToPki(this QualifiedCertificateTypes type)
		{
			return type switch
			{
				QualifiedCertificateTypes.ElectronicSignature => QualifiedCertificateType.ElectronicSignature,
				QualifiedCertificateTypes.ElectronicSeal => QualifiedCertificateType.ElectronicSeal,
				QualifiedCertificateTypes.WebsiteAuthentication => QualifiedCertificateType.WebsiteAuthentication,
				_ => throw new ApiException(ErrorCodes.BadQualifiedCertificateType, $"Bad qualified certificate type: '{type}'"),
			};
		}

		/// <summary>
		/// With no digest given, picks one from the CSR's key, for example SHA-256 for RSA 2048 or
		/// EC P-256.
		/// </summary>
		public static DigestAlgorithmAndValue GetToSignHash(this CsrGenerator csrGen, DigestAlgorithm digestAlgorithm = null)
		{
			if(digestAlgorithm is null)
				digestAlgorithm = CryptoUtil.GetRecommendedDigestAlgorithm(csrGen.PublicKey);

			var toSignBytes = csrGen.GetToSignBytes();
			var toSignHash = digestAlgorithm.ComputeHash(toSignBytes);
			return new DigestAlgorithmAndValue(digestAlgorithm, toSignHash);
		}

		public static void SetPrecomputedSignature(this CsrGenerator csrGen, DigestAlgorithmAndValue toSignHash, byte[] signature)
		{
			// The signature algorithm comes from the key's algorithm plus the hash's digest, so
			// the signature must have been made over that same hash.
			var sigAlg = csrGen.PublicKey.Algorithm.GetSignatureAlgorithm(toSignHash.Algorithm);
			csrGen.SetPrecomputedSignature(sigAlg, signature);
		}

		public static void AddCertificatePolicy(this BasePKCertificateGenerator certGen, CertificatePolicyModel policy)
		{
			// A null or empty StatementUrl adds the policy without a URI; otherwise it must be an
			// absolute URI or the Uri constructor throws UriFormatException.
			certGen.AddCertificatePolicy(policy.Oid, !String.IsNullOrEmpty(policy.StatementUrl) ? new Uri(policy.StatementUrl) : null, policy.UserNotices);
		}

		public static void AddCertificatePolicies(this BasePKCertificateGenerator certGen, IEnumerable<CertificatePolicyModel> policies)
		{
			// A null policy list adds nothing.
			if(policies != null)
			{
				foreach(var policy in policies)
					certGen.AddCertificatePolicy(policy);
			}
		}
	}
}
