/*
 * Converts between CYDETOR order parameters and X.509 certificates in both directions.
 * ValidateOrder checks person and company fields. FormatPKCertificate writes a policy OID, a
 * subject with fixed attributes, an e-mail SAN and one custom string extension per filled field,
 * and DecodePKCertificate reads those extensions back under the same OIDs. The type is carried
 * only by the policy OID, so getPolicyOid and getCertificateType must stay inverse. The phone is
 * stored with a leading 0 and restored to +593 form on decode.
 */
namespace Melsano.Amplia.Site.CertificateFormatting
{
	using Melsano.Amplia.Api;
	using Melsano.Amplia.Api.CertificateFormatting;
	using Melsano.Pki;
	using Melsano.Pki.Asn1;
	using Melsano.Pki.Issuer;
	using Microsoft.Extensions.Logging;
	using Classes;
	using System.Collections.Generic;
	using System;
	using System.Linq;
	using NameModel = Melsano.Pki.Issuer.NameModel;

	/// <summary>
	/// Formats CYDETOR certificates.
	/// </summary>
	public class EcuadorCydetorCertificateFormatter: BaseCertificateFormatter<EcuadorCydetorCertificateParameters, EcuadorCydetorTemplateParameters>
	{
		/// <summary>
		/// Prefix that encodePhoneNumber swaps for a leading 0 and decodePhoneNumber restores, so
		/// "+593991234567" is stored as "0991234567" and read back unchanged.
		/// </summary>
		const string EcuadorDialingCode = "+593";
		readonly ILogger<EcuadorCydetorCertificateFormatter> logger;

		public EcuadorCydetorCertificateFormatter(ILogger<EcuadorCydetorCertificateFormatter> logger)
		{
			this.logger = logger;
		}
		
		protected override EcuadorCydetorTemplateParameters GetDefaultTemplate()
		{
			return new EcuadorCydetorTemplateParameters();
		}
	
		/// <summary>
		/// Empty strings count as missing. A Person with any CompanyName is rejected, and a Company
		/// needs both CompanyName and Ruc. Any other Type is returned unchecked and would make
		/// getPolicyOid throw NotSupportedException if formatted.
		/// </summary>
		protected override EcuadorCydetorCertificateParameters ValidateOrder(EcuadorCydetorCertificateParameters certParams, EcuadorCydetorTemplateParameters templateParams)
		{
			if (certParams.Type == EcuadorCydetorCertificateTypes.Person)
			{
				if (!string.IsNullOrEmpty(certParams.CompanyName)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates cannot have a {nameof(certParams.CompanyName)}");
			}
			else if (certParams.Type == EcuadorCydetorCertificateTypes.Company)
			{
				if (string.IsNullOrEmpty(certParams.CompanyName)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates must have a {nameof(certParams.CompanyName)}");
				if (string.IsNullOrEmpty(certParams.Ruc)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates must have a {nameof(certParams.Ruc)}");
			}
			return certParams;
		}
		
		/// <summary>
		/// No template fields are compared, so the returned list is always empty.
		/// </summary>
		protected override List<EntityChange> CompareTemplates(EcuadorCydetorTemplateParameters currentParameters, EcuadorCydetorTemplateParameters newParameters)
		{
			List<EntityChange> changeList = new List<EntityChange>();
			
			return changeList;
		}

		/// <summary>
		/// Needs the PKCertificate to be a Certificate instance, since the cast result is
		/// dereferenced to reach the raw extensions. A field is null when its extension is absent,
		/// and a present extension that decodes as no supported string type throws FormatException.
		/// </summary>
		protected override EcuadorCydetorCertificateParameters DecodePKCertificate(PKCertificate certificate)
		{
			X509Extensions extensions = (certificate as Certificate)!.Extensions;
			string? telephoneValue = tryGetExtension(extensions, Oids.Telephone);
			if (telephoneValue != null)
				telephoneValue = decodePhoneNumber(telephoneValue);

            // Type comes from the first certificate policy only. First throws when there is none,
            // and getCertificateType throws FormatException for an unknown OID.
            return new EcuadorCydetorCertificateParameters()
			{
				Type = getCertificateType(certificate.Extensions.GetCertificatePolicies().First().PolicyId),
				Identifier = tryGetExtension(extensions, Oids.Identifier),
				GivenNames = tryGetExtension(extensions, Oids.GivenNames),
				FamilyName1 = tryGetExtension(extensions, Oids.FamilyName1),
				FamilyName2 = tryGetExtension(extensions, Oids.FamilyName2),
				Address = tryGetExtension(extensions, Oids.Address),
				PhoneNumber = telephoneValue,
				City = tryGetExtension(extensions, Oids.City),
				Country = tryGetExtension(extensions, Oids.Country),
				CompanyName = tryGetExtension(extensions, Oids.CompanyName),
				Ruc = tryGetExtension(extensions, Oids.Ruc),
				Rup = tryGetExtension(extensions, Oids.Rup),
				EmailAddress = certificate.EmailAddress,
			};
		}


		protected override void FormatPKCertificate(PKCertificateGenerator certGen, EcuadorCydetorCertificateParameters certParams, EcuadorCydetorTemplateParameters templateParams, KeyMedia? keyMedia)
		{
			certGen.AddCertificatePolicy(getPolicyOid(certParams.Type));

			// SerialNumber is UtcTicks modulo 1,000,000,000 as unpadded decimal text, so it lies
			// between 0 and 999999999 and, with 100 ns ticks, cycles every 100 seconds. For
			// example, ticks 638000000123456789 give "123456789". CommonName is the joined name
			// parts, while the other attributes are fixed.
			var model = new NameModel()
			{
				CommonName = getFullName(certParams),
				SerialNumber = ((DateTimeOffset.Now.UtcTicks % 1_000_000_000)).ToString(),
				Locality = "QUITO",
				OrganizationalUnit = new string[] { "ENTIDAD DE CERTIFICACION DE INFORMACION-ECIBCE" },
				Organization = "BANCO CENTRAL DEL ECUADOR",
				Country = "EC",

			};
			certGen.SubjectName = NameGenerator.GenerateFromModel(model);
			
			if (!string.IsNullOrEmpty(certParams.EmailAddress))
			{
				certGen.SanFields = new GeneralNamesSanEncoding()
				{
					Rfc822Names = new List<string>() { certParams.EmailAddress }
				};
			}

			// Each field becomes a custom extension only when non-empty, so on decode a field left
			// blank comes back as null rather than an empty string.
			addExtensionIfNotEmpty(certGen, Oids.Identifier, certParams.Identifier);
			addExtensionIfNotEmpty(certGen, Oids.GivenNames, certParams.GivenNames);
			addExtensionIfNotEmpty(certGen, Oids.FamilyName1, certParams.FamilyName1);
			addExtensionIfNotEmpty(certGen, Oids.FamilyName2, certParams.FamilyName2);
			addExtensionIfNotEmpty(certGen, Oids.Address, certParams.Address);
			// encodePhoneNumber accepts null and returns it, so a missing phone adds no extension
			// despite the null-forgiving operator.
			addExtensionIfNotEmpty(certGen, Oids.Telephone, encodePhoneNumber(certParams.PhoneNumber!));
			addExtensionIfNotEmpty(certGen, Oids.City, certParams.City);
			addExtensionIfNotEmpty(certGen, Oids.Country, certParams.Country);
			addExtensionIfNotEmpty(certGen, Oids.CompanyName, certParams.CompanyName);
			addExtensionIfNotEmpty(certGen, Oids.Ruc, certParams.Ruc);
			addExtensionIfNotEmpty(certGen, Oids.Rup, certParams.Rup);
			// A null keyMedia adds no Contenedor extension, while an unlisted KeyMedia value
			// throws NotSupportedException before key usage is set.
			addExtensionIfNotEmpty(certGen, Oids.Contenedor, getContenedor(keyMedia));
            

			// Set key usage - digital signature
			certGen.KeyUsage = KeyUsage.DigitalSignature;

			// Overwrites any extended key usage already set on certGen with null.
			certGen.ExtendedKeyUsage = null;
		}

		/// <summary>
		/// Runs synchronously. Alias is "CompanyName (Ruc)" for companies and "full name
		/// (Identifier)" otherwise, so GivenNames "G", FamilyName1 "F", no FamilyName2 and
		/// Identifier "123" give "G F (123)". A null Ruc or Identifier leaves empty parentheses,
		/// and Keywords keep only non-empty values.
		/// </summary>
		protected override CertificateCommonParameters GetCommonParametersAsync(EcuadorCydetorCertificateParameters certParams, EcuadorCydetorTemplateParameters templateParameters)
		{
			return new CertificateCommonParameters()
			{
				Alias = certParams.Type == EcuadorCydetorCertificateTypes.Company
					? certParams.CompanyName + " (" + certParams.Ruc + ")"
					: getFullName(certParams) + " (" + certParams.Identifier + ")",
				CertificateType = certParams.Type.ToString(),
				SubjectIdentifier = certParams.Identifier,
				SubjectDisplayName = getFullName(certParams),
				EmailAddress = certParams.EmailAddress,
				Keywords = (new[] { certParams.Identifier, certParams.GivenNames, certParams.FamilyName1, certParams.FamilyName2, certParams.EmailAddress, certParams.CompanyName, certParams.Ruc }).Where(k => !string.IsNullOrEmpty(k))!,
				PhoneNumber = certParams.PhoneNumber,
			};
		}

		/// <summary>
		/// Returns null only when the OID is absent. Decoding failures are not caught here and
		/// propagate as FormatException.
		/// </summary>
		private static string? tryGetExtension(X509Extensions extensions, string oid)
		{
			var isPresent = extensions.TryGet(oid, out var extension);
			if (isPresent)
			{
				return decodeAsn1String(extension!.ValueEncoded);
			}
			return null;
		}

		private static void addExtensionIfNotEmpty(PKCertificateGenerator certGen, string oid, string? value)
		{
			if (!string.IsNullOrEmpty(value))
				certGen.AddRawCustomExtension(oid, false, encodeAsn1String(value));
		}

		/// <summary>
		/// Tries PrintableString, then UTF8String, then IA5String, swallowing each failure and
		/// returning the first decode that succeeds. encodeAsn1String only ever produces the first
		/// two types.
		/// </summary>
		private static string? decodeAsn1String(byte[] valueEncoded)
		{
			try
			{
				return Asn1Util.DecodePrintableString(valueEncoded);
			} catch {}

			try
			{
				return Asn1Util.DecodeUtf8String(valueEncoded);
			}
			catch { }

			try
			{
				return Asn1Util.DecodeIA5String(valueEncoded);
			}
			catch { }

			throw new FormatException("The given encoded ASN.1 value cannot be decoded as a string");
		}

		/// <summary>
		/// Uses PrintableString when that encoder accepts the text and falls back to UTF8String
		/// whenever it throws, for instance on characters PrintableString cannot hold, such as '@'.
		/// </summary>
		private static byte[] encodeAsn1String(string s)
		{
			try
			{
				return Asn1Util.DerEncodePrintableString(s);
			}
			catch
			{
				return Asn1Util.DerEncodeUtf8String(s);
			}
		}

		private static string? getContenedor(KeyMedia? keyMedia)
		{
			return keyMedia switch
			{
				KeyMedia.File => "SOFTWARE-ARCHIVO",
				KeyMedia.Roaming => "HARDWARE-ROAMING",
				KeyMedia.SmartCard => "HARDWARE-TOKEN",
				KeyMedia.Mobile => "HARDWARE-MOVIL",
				null => null,
				_ => throw new NotSupportedException($"KeyMedia not supported: {keyMedia}"),
			};
		}

		/// <summary>
		/// Joins only the non-empty name parts with single spaces, so a missing part leaves no
		/// double space. With no part set the result is an empty string.
		/// </summary>
		private static string getFullName(EcuadorCydetorCertificateParameters certParams)
		{
			var names = new string?[] { certParams.GivenNames, certParams.FamilyName1, certParams.FamilyName2 };
			return string.Join(" ", names.Where(p => !string.IsNullOrEmpty(p))!);
		}

		/// <summary>
		/// Only a leading +593 is replaced with 0. Numbers in any other form, and null or empty
		/// input, are returned as given.
		/// </summary>
		private static string? encodePhoneNumber(string? phoneNumber)
		{
			if (string.IsNullOrEmpty(phoneNumber)) return phoneNumber;

			if (phoneNumber.StartsWith(EcuadorDialingCode))
			{
				return '0' + phoneNumber.Substring(EcuadorDialingCode.Length);
			}

			return phoneNumber;
		}

		/// <summary>
		/// Any value starting with 0 gains the +593 prefix, even if it was written without one, so
		/// a stored "022345678" comes back as "+59322345678".
		/// </summary>
		private static string decodePhoneNumber(string phoneNumber)
		{
			if (phoneNumber.StartsWith("0"))
			{
				return EcuadorDialingCode + phoneNumber.Substring(1);
			}

			return phoneNumber;
		}
		
		private static string getPolicyOid(EcuadorCydetorCertificateTypes type)
		{
			return type switch
			{
				EcuadorCydetorCertificateTypes.Person => Oids.PersonalCertificatePolicy,
				EcuadorCydetorCertificateTypes.Company => Oids.CompanyCertificatePolicy,
				_ => throw new NotSupportedException($"Certificate type not supported: {type}"),
			};
		}

		/// <summary>
		/// Any policy OID other than the two listed throws FormatException, so certificates under
		/// other policies cannot be decoded here.
		/// </summary>
		private static EcuadorCydetorCertificateTypes getCertificateType(string policyOid)
		{
			return policyOid switch
			{
				Oids.PersonalCertificatePolicy => EcuadorCydetorCertificateTypes.Person,
				Oids.CompanyCertificatePolicy => EcuadorCydetorCertificateTypes.Company,
				_ => throw new FormatException("Unknown Ecuador CYDETOR certificate policy: " + policyOid),
			};
		}

		/// <summary>
		/// Both formatting and decoding use these OIDs, so changing a value makes
		/// DecodePKCertificate stop finding fields written under the old value.
		/// </summary>
		private class Oids
		{
			public const string Identifier = "1.3.6.1.4.1.37947.3.1";
			public const string GivenNames = "1.3.6.1.4.1.37947.3.2";
			public const string FamilyName1 = "1.3.6.1.4.1.37947.3.3";
			public const string FamilyName2 = "1.3.6.1.4.1.37947.3.4";
			public const string Address = "1.3.6.1.4.1.37947.3.7";
			public const string Telephone = "1.3.6.1.4.1.37947.3.8";
			public const string City = "1.3.6.1.4.1.37947.3.9";
			public const string CompanyName = "1.3.6.1.4.1.37947.3.10";
			public const string Ruc = "1.3.6.1.4.1.37947.3.11";
			public const string Country = "1.3.6.1.4.1.37947.3.12";

			public const string Rup = "1.3.6.1.4.1.37947.3.50";
			public const string Contenedor = "1.3.6.1.4.1.37947.3.51";
			
			public const string PersonalCertificatePolicy = "1.3.6.1.4.1.37947.2.1.1";
			public const string CompanyCertificatePolicy = "1.3.6.1.4.1.37947.2.2.1";
		}

	}
}
