/*
 * Adds country-specific fields to CertificateModel through its partial declaration. PkiBrazil
 * holds ICP-Brasil identifiers and PkiItaly the Italian ones, each typed by a certificate-type
 * enum from the PKI library. Identifiers and DateOfBirth are plain strings, and nothing in these
 * types parses or checks their format.
 */
using Melsano.Pki;

namespace Melsano.TelreTo.Api {

	public partial class CertificateModel {
		public PkiBrazilCertificateModel PkiBrazil { get; set; }
		public PkiItalyCertificateModel PkiItaly { get; set; }
	}

	public class PkiBrazilCertificateModel {
		public IcpBrasilCertificateFields.CertificateTypes CertificateType { get; set; }
		public string Cpf { get; set; }
		public string Cnpj { get; set; }
		public string Responsavel { get; set; }
		public string DateOfBirth { get; set; }
		public string CompanyName { get; set; }
		public string OabUF { get; set; }
		public string OabNumero { get; set; }
		public string RGNumero { get; set; }
		public string RGEmissor { get; set; }
		public string RGEmissorUF { get; set; }
	}

	public class PkiItalyCertificateModel {
		public ItalyCertificateFields.CertificateTypes CertificateType { get; set; }
		public string CodiceFiscale { get; set; }
		public string IdCarta { get; set; }
	}
}
