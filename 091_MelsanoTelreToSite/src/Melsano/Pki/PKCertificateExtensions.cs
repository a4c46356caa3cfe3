namespace Melsano.Pki;

public static class PKCertificateExtensions
{
	/// <summary>
	/// Gets the name of the subject of the certificate, to be displayed to a user.
	/// </summary>
	public static string GetSubjectName(this PKCertificate certificate)
	{
		// The Brazilian responsible-person field, when present, wins over the display name.
		if (!string.IsNullOrEmpty(certificate.PkiBrazil.Responsavel)) return certificate.PkiBrazil.Responsavel;
		return certificate.SubjectDisplayName;
	}

	/// <summary>
	/// Gets an identifier of the subject of the certificate, to be uniquely identified by a user.
	/// </summary>
	public static string GetSubjectIdentifier(this PKCertificate certificate)
	{
		// Order of precedence: Brazilian CPF, then Italian codice fiscale, then the subject serial
		// number.
		if (!string.IsNullOrEmpty(certificate.PkiBrazil.CPF)) return certificate.PkiBrazil.CPF;
		if (!string.IsNullOrEmpty(certificate.PkiItaly.CodiceFiscale)) return certificate.PkiItaly.CodiceFiscale;
		return certificate.SubjectName.SerialNumber;
	}

	/// <summary>
	/// Gets the name of the organization which issued the certificate.
	/// </summary>
	public static string GetOrganizationName(this PKCertificate certificate)
	{
		// Individual (pessoa física) certificates give no organization, even if the subject has
		// one.
		if (certificate.PkiBrazil.IsPessoaJuridica) return certificate.PkiBrazil.CompanyName;
		if (certificate.PkiBrazil.IsPessoaFisica) return null;
		return certificate.SubjectName.Organization;
	}

	/// <summary>
	/// Gets an identifier of the organization which issued the certificate, to be uniquely identified by a user.
	/// </summary>
	public static string GetOrganizationIdentifier(this PKCertificate certificate)
	{
		if (!string.IsNullOrEmpty(certificate.PkiBrazil.Cnpj)) return certificate.PkiBrazil.Cnpj;
		return certificate.SubjectName.OrganizationIdentifier;
	}

	/// <summary>
	/// Gets the PEM-encoded version of this certificate.
	/// </summary>
	public static string GetPemEncoded(this PKCertificate certificate) => PkiUtil.EncodePem(PemObjects.PKCertificate, certificate.EncodedValue);

	/// <summary>
	/// Checks if the certificate is currently in validity.
	/// </summary>
	public static bool InEffect(this PKCertificate certificate) => certificate.ValidityStart <= DateTimeOffset.Now && DateTimeOffset.Now <= certificate.ValidityEnd;

	/// <summary>
	/// Returns a CSP for the given public key and digest algorithm.
	/// </summary>
	public static ISignatureCsp GetCsp(this PublicKey publicKey, DigestAlgorithm digestAlgorithm) => publicKey.Algorithm.GetSignatureAlgorithm(digestAlgorithm).GetCsp(publicKey);
}
