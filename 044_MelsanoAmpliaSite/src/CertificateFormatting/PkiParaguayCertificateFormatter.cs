/*
 * Validates orders for Paraguayan PKI certificates of three kinds (Signature, Seal and Tax),
 * builds their X.509 subject and SAN names, decodes issued certificates back into order
 * parameters, and derives alias and keyword data. The kind comes from getType, which validation,
 * formatting and common parameters all use, with the order's value taking precedence over the
 * template's. Seal certificates swap where identifiers go: the subject holds the organization and
 * RUC, while a SAN directory name holds the person and their document. DecodePKCertificate reads
 * the same layout back and recognizes the kind from words that getTypeDenominator writes into the
 * subject Organization. Names are trimmed, passed through Spanish diacritic removal and
 * uppercased.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using NameModel = Melsano.Pki.Issuer.NameModel;

namespace Melsano.Amplia.Site.CertificateFormatting;

/// <summary>
/// PKI Paraguay certificate formatter that creates signature and seal certificates for Paraguay's PKI implementation.
/// </summary>
public class PkiParaguayCertificateFormatter : BaseCertificateFormatter<PkiParaguayCertificateParameters, PkiParaguayTemplateParameters>
{
	/// <summary>
	/// Used both to build RUC serial numbers and to recognize them when decoding, so changing it
	/// stops already issued certificates from yielding a RUC.
	/// </summary>
	private const string RucPrefix = "RUC";

	private readonly ILogger<PkiParaguayCertificateFormatter> logger;

	public PkiParaguayCertificateFormatter(ILogger<PkiParaguayCertificateFormatter> logger)
	{
		this.logger = logger;
	}

	/// <summary>
	/// A template with these defaults makes getType resolve to Signature whenever the order leaves
	/// Type null.
	/// </summary>
	protected override PkiParaguayTemplateParameters GetDefaultTemplate()
	{
		return new PkiParaguayTemplateParameters
		{
			Type = PkiParaguayCertificateTypes.Signature
		};
	}

	protected override PkiParaguayCertificateParameters ValidateOrder(PkiParaguayCertificateParameters certParams, PkiParaguayTemplateParameters templateParams)
	{
		// Validate document
		try
		{
			// Called only for its exception: any enum value other than NationalId or Passport
			// makes getDocumentTypePrefix throw ArgumentException, which is rewrapped as an API
			// error.
			getDocumentTypePrefix(certParams.DocumentType);
		}
		catch (ArgumentException e)
		{
			throw new ApiException(ErrorCodes.InvalidCertificateParameters, $"Bad document type: {certParams.DocumentType}", innerException: e);
		}

		PkiParaguayCertificateTypes type = this.getType(certParams, templateParams);

		// Seal and Tax both need Organization and RUC; Seal also needs OrganizationalUnit and
		// Application, because FormatPKCertificate writes Application into the SAN Organization.
		if (type is PkiParaguayCertificateTypes.Seal or PkiParaguayCertificateTypes.Tax)
		{
			if (string.IsNullOrEmpty(certParams.Organization))
				throw new ApiException(ErrorCodes.InvalidCertificateParameters, $"The {nameof(PkiParaguayCertificateParameters.Organization)} field is required for {type} certificates");

			if (string.IsNullOrEmpty(certParams.Ruc))
				throw new ApiException(ErrorCodes.InvalidCertificateParameters, $"The {nameof(PkiParaguayCertificateParameters.Ruc)} field is required for {type} certificates");
		}

		if (type == PkiParaguayCertificateTypes.Seal)
		{
			if (string.IsNullOrEmpty(certParams.OrganizationalUnit))
				throw new ApiException(ErrorCodes.InvalidCertificateParameters, $"The {nameof(PkiParaguayCertificateParameters.OrganizationalUnit)} field is required for {type} certificates");

			if (string.IsNullOrEmpty(certParams.Application))
				throw new ApiException(ErrorCodes.InvalidCertificateParameters, $"The {nameof(PkiParaguayCertificateParameters.Application)} field is required for {type} certificates");
		}

		// Validate RUC if supplied
		if (!string.IsNullOrEmpty(certParams.Ruc) && !Util.IsValidParaguayRuc(certParams.Ruc))
			throw new ApiException(ErrorCodes.InvalidCertificateParameters, $"The {nameof(PkiParaguayCertificateParameters.Ruc)} is invalid: '{certParams.Ruc}'");

		// Returns the same instance unchanged; nothing is normalized at this stage.
		return certParams;
	}

	protected override List<EntityChange> CompareTemplates(PkiParaguayTemplateParameters currentParameters, PkiParaguayTemplateParameters newParameters)
	{
		var changes = new List<EntityChange>();
		// Only Type is compared, so a template that differs in nothing else produces an empty
		// change list.
		if (newParameters.Type != currentParameters.Type)
			changes.Add(new EntityChange(nameof(PkiParaguayTemplateParameters.Type), currentParameters.Type, newParameters.Type));

		return changes;
	}

	protected override PkiParaguayCertificateParameters DecodePKCertificate(PKCertificate certificate)
	{
		Name altNames = null;
		// altNames stays null when the SAN extension is absent or holds no directory name;
		// non-seal fields tolerate this through the null-conditional reads below.
		if (certificate.Extensions.TryGet("2.5.29.17", out var altNamesExtension))
		{
			var altNamesValue = GeneralNames.Decode(altNamesExtension.ValueEncoded);
			altNamesValue.TryGetName(out altNames);
		}

		// Detection depends on the denominators from getTypeDenominator: only the seal text
		// contains "SELLO" and only the tax text contains "TRIBUTARIO", so any other Organization
		// decodes as Signature.
		var isSeal = certificate.SubjectName.Organization?.Contains("SELLO", StringComparison.OrdinalIgnoreCase) ?? false;
		var isTax = certificate.SubjectName.Organization?.Contains("TRIBUTARIO", StringComparison.OrdinalIgnoreCase) ?? false;

		if (isSeal && altNames == null)
			throw new FormatException($"The given {PkiParaguayCertificateTypes.Seal} certificate does not have a SAN extension");

		// Mirrors FormatPKCertificate: a seal keeps the organization in the subject CN and the
		// Application in the SAN Organization, while other kinds keep the organization in the SAN.
		var value = new PkiParaguayCertificateParameters
		{
			Type = isSeal ? PkiParaguayCertificateTypes.Seal : isTax ? PkiParaguayCertificateTypes.Tax : PkiParaguayCertificateTypes.Signature,
			Organization = isSeal ? certificate.SubjectName.CommonName : altNames?.Organization,
			EmailAddress = certificate.EmailAddress,
			OrganizationalUnit = altNames?.OrganizationUnit,
			Title = altNames?.Title,
			Application = isSeal ? altNames?.Organization : null
		};

		// A seal stores the document in the SAN serial number, and other kinds store it in the
		// subject serial number; for example, "CI1234567" yields NationalId and "1234567". If no
		// prefix matches, both document fields keep their defaults.
		if (tryParseDocumentTypeAndNumber(isSeal ? altNames.SerialNumber : certificate.SubjectName.SerialNumber, out var documentType, out var documentNumber))
		{
			value.DocumentType = documentType;
			value.DocumentNumber = documentNumber;
		}

		// The RUC sits in the subject for seals and in the SAN otherwise; a serial number without
		// the RUC prefix leaves Ruc null.
		if (tryParseRuc(isSeal ? certificate.SubjectName.SerialNumber : altNames?.SerialNumber, out var ruc))
		{
			value.Ruc = ruc;
		}

		if (!isSeal)
		{
			value.GivenNames = certificate.SubjectName.GivenName;
			value.Surnames = certificate.SubjectName.Surname;
		}
		else if (!string.IsNullOrWhiteSpace(altNames.CommonName))
		{
			// A seal stores the person only as a single full name, so the split uses the first
			// space: "JUAN CARLOS PEREZ" gives GivenNames "JUAN" and Surnames "CARLOS PEREZ".
			// Multi-word given names therefore do not round-trip.
			var parts = altNames.CommonName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			value.GivenNames = parts[0];
			value.Surnames = string.Join(' ', parts[1..]);
		}

		return value;
	}

	protected override void FormatPKCertificate(PKCertificateGenerator certGen, PkiParaguayCertificateParameters certParams, PkiParaguayTemplateParameters templateParams, KeyMedia? keyMedia)
	{
		// The key media selects both the SAN Description and the numeric security level in the
		// subject OU, so none can be produced without it.
		if (keyMedia == null)
			throw new NotSupportedException("The key media must be specified");

		var type = getType(certParams, templateParams);
		var isSeal = type == PkiParaguayCertificateTypes.Seal;

		certGen.IncludeAuthorityKeyId = true;
		certGen.IncludeSubjectKeyId = true;
		certGen.KeyUsage = KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment;
		// Tax certificates get client authentication in place of document signing; Signature and
		// Seal share the default branch.
		certGen.ExtendedKeyUsage = type switch
		{
			PkiParaguayCertificateTypes.Tax => ExtendedKeyUsage.EmailProtection | ExtendedKeyUsage.ClientAuthentication,
			_ => ExtendedKeyUsage.EmailProtection | ExtendedKeyUsage.DocumentSigning
		};
		certGen.ExtendedKeyUsageCritical = true;

		certGen.EndEntityBasicConstraintsCritical = true;

		// Generate SAN
		var sanModel = new NameModel();
		// Always assigned as Rfc822Names below, so it is an empty list when no email is given.
		var emails = new List<string>();
		if (!string.IsNullOrEmpty(certParams.EmailAddress))
			emails.Add(certParams.EmailAddress);

		if (!string.IsNullOrEmpty(certParams.OrganizationalUnit))
			sanModel.OrganizationalUnit = new List<string> { normalizeName(certParams.OrganizationalUnit) };

		if (!string.IsNullOrEmpty(certParams.Title))
			sanModel.Title = normalizeName(certParams.Title);

		// Non-seal SANs carry the organization and the RUC; the seal branch instead carries the
		// person's full name and document, because its subject holds the organization.
		if (!isSeal)
		{
			if (!string.IsNullOrEmpty(certParams.Organization))
				sanModel.Organization = normalizeName(certParams.Organization);

			if (!string.IsNullOrEmpty(certParams.Ruc))
				sanModel.SerialNumber = getRucSerialNumber(certParams);

			// The description wording depends on the key media, and any media outside the three
			// listed ones throws.
			sanModel.Description = keyMedia switch
			{
				KeyMedia.SoftToken => "FIRMA ELECTRÓNICA de nivel medio",
				KeyMedia.Smartcard => "FIRMA ELECTRÓNICA CUALIFICADA",
				KeyMedia.CloudHsm => "FIRMA ELECTRÓNICA CUALIFICADA CENTRALIZADA",
				_ => throw new NotSupportedException($"Unsupported key media: {keyMedia}")
			};
		}
		else
		{
			sanModel.CommonName = getNormalizedFullName(certParams);
			sanModel.SerialNumber = getDocumentTypeAndNumber(certParams);

			sanModel.Description = keyMedia switch
			{
				KeyMedia.SoftToken => "SELLO ELECTRÓNICO de nivel medio",
				KeyMedia.Smartcard => "SELLO ELECTRÓNICO CUALIFICADO",
				KeyMedia.CloudHsm => "SELLO ELECTRÓNICO CUALIFICADO CENTRALIZADO",
				_ => throw new NotSupportedException($"Unsupported key media: {keyMedia}")
			};

			// The Application is a mandatory field for seals
			sanModel.Organization = normalizeName(certParams.Application);
		}

		// The SAN has the email names plus exactly one directory name built from sanModel.
		certGen.SanFields =
			new GeneralNamesSanEncoding
			{
				Rfc822Names = emails,
				DirectoryNames = new List<Name>
				{
					NameGenerator.GenerateFromModel(sanModel, NameGeneratorTypePolicies.ComponentSeparatedByMultipleWhitespaces)
				}
			};

		// Generate certificate Subject Name
		var model = new NameModel();
		// The subject Organization is the type denominator, which DecodePKCertificate later
		// inspects to recover the type.
		model.Country = "PY";
		model.Organization = getTypeDenominator(type);

		if (!isSeal)
		{
			// The OU is a letter plus the security level: Smartcard gives "F2" here and "S2" for a
			// seal.
			model.OrganizationalUnit = new List<string>() { $"F{getSecurityLevel(keyMedia.Value)}" };
			model.CommonName = getNormalizedFullName(certParams);
			model.SerialNumber = getDocumentTypeAndNumber(certParams);
			model.Surname = normalizeName(certParams.Surnames);
			model.GivenName = normalizeName(certParams.GivenNames);
		}
		else
		{
			model.OrganizationalUnit = new List<string>() { $"S{getSecurityLevel(keyMedia.Value)}" };
			model.CommonName = normalizeName(certParams.Organization);
			// A seal's subject serial is the RUC, for example "RUC80012345-6", rather than the
			// person's document.
			model.SerialNumber = getRucSerialNumber(certParams);
		}

		certGen.SubjectName = NameGenerator.GenerateFromModel(model, NameGeneratorTypePolicies.ComponentSeparatedByMultipleWhitespaces);
	}

	protected override CertificateCommonParameters GetCommonParametersAsync(PkiParaguayCertificateParameters certParams, PkiParaguayTemplateParameters templateParameters)
	{
		var type = getType(certParams, templateParameters);
		// Empty or null values are filtered out of Keywords, so absent RUC or email leave no blank
		// entries.
		var pdfParams = new CertificateCommonParameters
		{
			CertificateType = getTypeDenominator(type),
			EmailAddress = certParams.EmailAddress,
			PhoneNumber = certParams.PhoneNumber,
			Keywords = new[]
			{
				certParams.DocumentNumber,
				certParams.Ruc,
				certParams.EmailAddress
			}.Where(k => !string.IsNullOrEmpty(k))
		};

		if (type == PkiParaguayCertificateTypes.Seal)
		{
			pdfParams.SubjectIdentifier = getRucSerialNumber(certParams);
			pdfParams.SubjectDisplayName = normalizeName(certParams.Organization);
		}
		else
		{
			pdfParams.SubjectIdentifier = getDocumentTypeAndNumber(certParams);
			pdfParams.SubjectDisplayName = getNormalizedFullName(certParams);
		}

		// For example, "JUAN PEREZ (CI1234567)" for a signature, or the organization with its RUC
		// serial for a seal.
		pdfParams.Alias = pdfParams.SubjectDisplayName + " (" + pdfParams.SubjectIdentifier + ")";

		return pdfParams;
	}

	private PkiParaguayCertificateTypes getType(PkiParaguayCertificateParameters certParams, PkiParaguayTemplateParameters templateParams)
	{
		// The order's Type wins over the template's; a null template is allowed, and throws only
		// if neither supplies a type.
		return certParams.Type ?? templateParams?.Type ?? throw new ApiException(ErrorCodes.InvalidCertificateParameters, "The type of the certificate must be specified either on the certificate parameters or on the template parameters");
	}

	private string getTypeDenominator(PkiParaguayCertificateTypes type)
	{
		return type switch
		{
			PkiParaguayCertificateTypes.Signature => "CERTIFICADO CUALIFICADO DE FIRMA ELECTRÓNICA",
			PkiParaguayCertificateTypes.Seal => "CERTIFICADO CUALIFICADO DE SELLO ELECTRÓNICO",
			PkiParaguayCertificateTypes.Tax => "CERTIFICADO CUALIFICADO TRIBUTARIO",
			_ => throw new NotSupportedException($"Unsupported type: {type}")
		};
	}

	private string getNormalizedFullName(PkiParaguayCertificateParameters certParams)
	{
		// String concatenation treats a null part as empty, and normalizeName trims the leftover
		// space, so a missing given name yields just the surnames.
		return normalizeName(certParams.GivenNames + ' ' + certParams.Surnames);
	}

	private string getDocumentTypeAndNumber(PkiParaguayCertificateParameters certParams)
	{
		return getDocumentTypePrefix(certParams.DocumentType) + certParams.DocumentNumber;
	}

	private string getRucSerialNumber(PkiParaguayCertificateParameters certParams)
	{
		// The identifier is split before its last character to set the check digit apart:
		// "800123456" becomes "RUC80012345-6".
		var rucNumber = normalizeIdentifier(certParams.Ruc);

		// The last character is the check digit
		return $"{RucPrefix}{rucNumber[..^1]}-{rucNumber[^1]}";
	}

	/// <summary>
	/// Static so the parse loop can map every enum value; its exception also serves as
	/// ValidateOrder's document-type check.
	/// </summary>
	private static string getDocumentTypePrefix(PkiParaguayDocumentTypes type)
	{
		return type switch
		{
			PkiParaguayDocumentTypes.NationalId => "CI",
			PkiParaguayDocumentTypes.Passport => "PAS",
			_ => throw new ArgumentException($"Bad type: {type}")
		};
	}

	/// <summary>
	/// Levels 1 to 3 follow SoftToken, Smartcard and CloudHsm, and appear in the subject OU.
	/// </summary>
	private static int getSecurityLevel(KeyMedia keyMedia)
	{
		return keyMedia switch
		{
			KeyMedia.SoftToken => 1,
			KeyMedia.Smartcard => 2,
			KeyMedia.CloudHsm => 3,
			_ => throw new NotSupportedException($"Unsupported key media: {keyMedia}")
		};
	}

	private bool tryParseDocumentTypeAndNumber(string serialNumber, out PkiParaguayDocumentTypes documentType, out string documentNumber)
	{
		// Each enum value is tried in turn, so adding a document type without a prefix here makes
		// decoding throw. Matching ignores case, and the first matching prefix wins.
		var types = Enum.GetValues(typeof(PkiParaguayDocumentTypes)).Cast<PkiParaguayDocumentTypes>();
		foreach (var type in types)
		{
			var prefix = getDocumentTypePrefix(type);
			if (serialNumber.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				documentType = type;
				documentNumber = serialNumber[prefix.Length..];
				return true;
			}
		}

		documentType = default;
		documentNumber = null;
		return false;
	}

	private bool tryParseRuc(string serialNumber, out string ruc)
	{
		if (serialNumber != null && serialNumber.StartsWith(RucPrefix, StringComparison.OrdinalIgnoreCase))
		{
			// The text after the prefix goes through the same identifier normalization used when
			// the RUC serial number was built.
			ruc = normalizeIdentifier(serialNumber[RucPrefix.Length..]);
			return true;
		}
		ruc = null;
		return false;
	}

	private string normalizeName(string s)
	{
		// ToUpper without arguments uses the current culture's casing rules.
		return Util.RemoveDiacriticsEs(s.Trim()).ToUpper();
	}

	private string normalizeIdentifier(string s)
	{
		return Util.RemovePunctuation(s.Trim());
	}
}
