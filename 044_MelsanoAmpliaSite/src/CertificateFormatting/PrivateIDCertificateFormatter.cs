/*
 * Issues attribute certificates, never public-key certificates, for a private identity format
 * whose holder name joins a person's name and CPF with a colon. The SvceAuthInfo attribute carries
 * the issuer's subject as its service and, as its ident, the template's identity-type OID plus the
 * ID number. DecodeAttributeCertificate reverses both encodings to rebuild the order parameters.
 * SvceAuthInfo is a small ASN.1 type that serializes that attribute as a DER sequence of two or
 * three elements.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Certificates.Attributes;
using Melsano.Pki.Issuer;
using Melsano.Pki.Asn1;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using AttributeCertificate = Melsano.Pki.AttributeCertificate;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using NameModel = Melsano.Pki.Issuer.NameModel;
using OtherName = Melsano.Pki.OtherName;
namespace Melsano.Amplia.Site.CertificateFormatting;

/// <summary>
/// Private ID certificate formatter that creates certificates according to the format Melsano uses with some of its
/// private customers that does not fit within the ICP-Brasil norms.
/// </summary>
public class PrivateIDCertificateFormatter : BaseCertificateFormatter<PrivateIDCertificateParameters, PrivateIDTemplateParameters>
{
	private readonly ILogger<PrivateIDCertificateFormatter> logger;

	public PrivateIDCertificateFormatter(ILogger<PrivateIDCertificateFormatter> logger)
	{
		this.logger = logger;
	}

	/// <summary>
	/// Only attribute certificates are supported; FormatPKCertificate and DecodePKCertificate both
	/// throw NotSupportedException.
	/// </summary>
	protected override bool SupportsAttributeCertificates => true;

	protected override bool SupportsPublicKeyCertificates => false;

	protected override PrivateIDTemplateParameters GetDefaultTemplate()
	{
		// This OID becomes the type identifier inside the ident otherName of every certificate
		// issued under a default template.
		return new PrivateIDTemplateParameters
		{
			IdentityTypeOid = "1.3.6.1.4.1.46332.2.0"
		};
	}

	protected override List<EntityChange> CompareTemplates(PrivateIDTemplateParameters currentParameters, PrivateIDTemplateParameters newParameters)
	{
		var changes = new List<EntityChange>();
		if (newParameters.IdentityTypeOid != currentParameters.IdentityTypeOid)
			changes.Add(new EntityChange(nameof(PrivateIDTemplateParameters.IdentityTypeOid), currentParameters.IdentityTypeOid, newParameters.IdentityTypeOid));

		if (newParameters.IdentityTypeAlias != currentParameters.IdentityTypeAlias)
			changes.Add(new EntityChange(nameof(PrivateIDTemplateParameters.IdentityTypeAlias), currentParameters.IdentityTypeAlias, newParameters.IdentityTypeAlias));

		return changes;
	}

	protected override CertificateCommonParameters GetCommonParametersAsync(PrivateIDCertificateParameters certParams, PrivateIDTemplateParameters templateParams)
	{
		var alias = new StringBuilder();
		alias.Append(certParams.Name);
		var identitySuffix = !string.IsNullOrEmpty(templateParams.IdentityTypeAlias)
			? $" ({templateParams.IdentityTypeAlias} {certParams.IDNumber})"
			: $" ({certParams.IDNumber})";

		// The suffix is dropped entirely rather than truncated past 200 characters: a
		// 190-character name with " (12345)" gives 198 and keeps it, while a 195-character name
		// does not.
		if (alias.Length + identitySuffix.Length <= 200)
			alias.Append(identitySuffix);

		var pdfParams = new CertificateCommonParameters
		{
			Alias = alias.ToString(),
			Keywords = new[] { certParams.Name, certParams.Cpf, certParams.IDNumber }
		};

		return pdfParams;
	}

	protected override void FormatPKCertificate(PKCertificateGenerator certGen, PrivateIDCertificateParameters certParams, PrivateIDTemplateParameters templateParams, KeyMedia? keyMedia)
	{
		throw new NotSupportedException();
	}

	protected override PrivateIDCertificateParameters ValidateOrder(PrivateIDCertificateParameters certParams, PrivateIDTemplateParameters templateParams)
	{
		// The CPF is validated with normalization, and only its punctuation-stripped form is
		// stored below.
		if (!Util.IsValidCpf(certParams.Cpf, normalize: true))
			throw new ApiException(ErrorCodes.InvalidCpf, "Invalid CPF: " + certParams.Cpf);

		// Only Name, the stripped Cpf and IDNumber are carried into the returned object.
		var validated = new PrivateIDCertificateParameters
		{
			Name = certParams.Name,
			Cpf = Util.RemovePunctuation(certParams.Cpf),
			IDNumber = certParams.IDNumber
		};

		return validated;
	}

	protected override void FormatAttributeCertificate(AttributeCertificateGenerator certGen, PrivateIDCertificateParameters certParams, PrivateIDTemplateParameters templateParams, PKCertificate issuer)
	{
		// generate the holder name
		var holderNameModel = new NameModel() { CommonName = certParams.Name + ":" + certParams.Cpf };
		// The holder CN is "Name:Cpf", which DecodeAttributeCertificate splits apart again.
		certGen.SetHolderName(
			NameGenerator.GenerateFromModel(holderNameModel, NameGeneratorTypePolicies.BerEncodingAlwaysOctetString));

		// Generate SvceAuthInfo, which contains the service, ident and authInfo attributes. The standard states that
		// "service" is the issuer's name. However, we get the subject key identifier here to maintain compatibility
		// with some SDKs (Melsano Web PKI's for example) and to allow linking the AC with the CA in situations where the
		// issuer has multiple certificates with the same subject name.
		var serviceName = new GeneralName(X509Name.GetInstance(Asn1Object.FromByteArray(issuer.SubjectName.EncodedValue)));
		// Tag 0 makes this an otherName whose value is a sequence of the identity-type OID and an
		// explicitly tagged PrintableString holding the ID number.
		var identName = new GeneralName(0, new DerSequence(
			new DerObjectIdentifier(templateParams.IdentityTypeOid), new DerTaggedObject(true, 0, new DerPrintableString(certParams.IDNumber))));
		// No authInfo is supplied, so the encoded sequence has two elements.
		var svceAuthInfo = new SvceAuthInfo(serviceName, identName, null);

		// Add the raw attribute. Apparently, BouncyCastle does not support generating SvceAuthInfo.
		certGen.AddRawAttribute("1.3.6.1.5.5.7.10.2", svceAuthInfo.GetDerEncoded());
	}

	protected override PrivateIDCertificateParameters DecodePKCertificate(PKCertificate certificate)
	{
		throw new NotSupportedException();
	}

	protected override PrivateIDCertificateParameters DecodeAttributeCertificate(AttributeCertificate certificate)
	{
		var holderName = CryptoUtil.GetRequiredSubjectDN(certificate).CommonName;
		// The first group is greedy, so the split happens at the last colon:
		// "ANA:SILVA:12345678901" gives Name "ANA:SILVA" and Cpf "12345678901".
		var nameMatch = Regex.Match(holderName, "^(.*):(.*)$");
		if (!nameMatch.Success)
			throw new FormatException("Could not parse the holder's common name (" + holderName + ")");

		// Only the first access identity is read; its value is cast to OtherName and decoded as a
		// PrintableString, matching how FormatAttributeCertificate built the ident.
		var svceAuthInfoAttr = certificate.Attributes.GetAccessIdentities().First();
		var idNumber = Asn1Util.DecodePrintableString(((OtherName)svceAuthInfoAttr.Identity.Value).ValueEncoded);

		var certParams = new PrivateIDCertificateParameters
		{
			Name = nameMatch.Groups[1].Value,
			Cpf = nameMatch.Groups[2].Value,
			IDNumber = idNumber
		};

		return certParams;
	}
}

/// <summary>
/// ASN.1 SEQUENCE of service and ident GeneralNames followed by an optional authInfo octet string,
/// built by hand for the raw attribute above.
/// </summary>
class SvceAuthInfo : Asn1Encodable
{
	public GeneralName Service { get; private set; }

	public GeneralName Ident { get; private set; }

	public Asn1OctetString AuthInfo { get; private set; }

	public static SvceAuthInfo GetInstance(object obj)
	{
		// A null input returns null, and an existing instance is returned as is.
		if (obj is null || obj is SvceAuthInfo)
			return (SvceAuthInfo)obj;
		else if (obj is Asn1Sequence sequence)
			return new SvceAuthInfo(sequence);
		else
			throw new ArgumentException("Unknown object in 'SvceAuthInfo' factory: " + obj.GetType().Name, "obj");
	}

	public SvceAuthInfo(GeneralName service, GeneralName ident, Asn1OctetString authInfo = null)
	{
		Service = service ?? throw new ArgumentNullException("service");
		Ident = ident ?? throw new ArgumentNullException("ident");
		AuthInfo = authInfo;
	}

	public SvceAuthInfo(Asn1Sequence seq)
	{
		// Two elements mean no authInfo; three mean the last element is the authInfo octet string.
		if (seq.Count < 2 || seq.Count > 3)
			throw new ArgumentException("Bad sequence size: " + seq.Count);

		Service = GeneralName.GetInstance(seq[0]);
		Ident = GeneralName.GetInstance(seq[1]);
		if (seq.Count == 3)
			AuthInfo = Asn1OctetString.GetInstance(seq[2]);
	}

	public override Asn1Object ToAsn1Object()
	{
		var v = new Asn1EncodableVector()
		{
			Service,
			Ident
		};

		// Omitting a null AuthInfo keeps two-element sequences the same size when re-encoded.
		if (AuthInfo != null)
			v.Add(AuthInfo);

		return new DerSequence(v);
	}
}
