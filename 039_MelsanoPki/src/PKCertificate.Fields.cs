/*
 * Presents a certificate's display names, key identifiers, key usages and country-specific field
 * views as properties. Most pass a factory to a holder's GetValue, which decides when the value is
 * built; KeyUsage and ExtendedKeyUsage query the extensions on every read.
 */
namespace Melsano.Pki {
	public partial class PKCertificate : Certificate {

		/// <summary>
		/// These overrides replace the base Certificate's members, so callers through the base type
		/// get the holder-backed values.
		/// </summary>
		public override string SubjectDisplayName => lzSubjectDisplayName.GetValue(getSubjectDisplayName);

		public override string IssuerDisplayName => lzIssuerDisplayName.GetValue(getIssuerDisplayName);

		/// <summary>
		/// The subject's e-mail address: the subject name's, or else the first RFC 822 name of the
		/// subject alternative name.
		/// </summary>
		public string EmailAddress => lzEmailAddress.GetValue(getEmailAddress);

		/// <summary>
		/// The subject key identifier extension's value, or null.
		/// </summary>
		public byte[] SubjectKeyIdentifier => lzSubjectKeyIdentifier.GetValue(() => this.Extensions.GetSubjectKeyIdentifier());

		/// <summary>
		/// Read anew on each access, with no holder, unlike the key identifiers around it.
		/// </summary>
		public KeyUsage? KeyUsage => this.Extensions.GetKeyUsage();

		public ExtendedKeyUsage? ExtendedKeyUsage => this.Extensions.GetExtendedKeyUsage();

		public byte[] AuthorityKeyIdentifier => lzAuthorityKeyIdentifier.GetValue(() => this.Extensions.GetAuthorityKeyIdentifier());

		/// <summary>
		/// Each country view is built by its create method through its own holder, independently of
		/// the others.
		/// </summary>
		public ItalyCertificateFields PkiItaly => lzItalyCertificateFields.GetValue(createItalyCertificateFields);

		public ArgentinaCertificateFields PkiArgentina => lzArgentinaCertificateFields.GetValue(createArgentinaCertificateFields);

		public IcpBrasilCertificateFields PkiBrazil => lzBrazilCertificateFields.GetValue(createBrazilCertificateFields);

		public EcuadorCertificateFields PkiEcuador => lzEcuadorCertificateFields.GetValue(createEcuadorCertificateFields);

		public PeruCertificateFields PkiPeru => lzPeruCertificateFields.GetValue(createPeruCertificateFields);

		public ParaguayCertificateFields PkiParaguay => lzParaguayCertificateFields.GetValue(createParaguayCertificateFields);
	}
}
