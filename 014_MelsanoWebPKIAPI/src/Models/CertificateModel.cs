using System;
using System.Collections.Generic;
using Melsano.Pki;

namespace Melsano.WebPki.CommonApi {

    /// <summary>
    /// Certificate info.
    /// </summary>
    public class CertificateModel {
        /// <summary>
        ///  Gets the certificate's subject name.
        /// </summary>
        public string SubjectName { get; set; }

        public string SubjectDN { get; set; }

        /// <summary>
        /// Gets the certificate's issuer name.
        /// </summary>
        public string IssuerName { get; set; }

        public string IssuerDN { get; set; }

        /// <summary>
        /// Gets the Email for the certificate, when available.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Thumbprint of the public key
        /// </summary>
        public byte[] Thumbprint { get; set; }

        /// <summary>
        /// Gets the key usage of the certificate
        /// </summary>
        public int KeyUsage { get; set; }

        public int? ExtendedKeyUsage { get; set; }

        public List<CertificatePolicyModel> CertificatePolicies { get; set; }

        /// <summary>
        /// Gets the beginning of the validity period
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }

        /// <summary>
        /// Gets the end of the validity period
        /// </summary>
        public DateTimeOffset ValidityEnd { get; set; }

        /// <summary>
        /// Whether the certificate may be removed from the store it was listed from.
        /// </summary>
        public bool CanRemove { get; set; }

        /// <summary>
        /// Whether the certificate lives on a remote (mobile) device.
        /// </summary>
        public bool IsRemote { get; set; }

        /// <summary>
        /// ICP-Brasil specific information, if present in the certificate
        /// </summary>
        public PkiBrazilModel PkiBrazil { get; set; }

        /// <summary>
        /// ICP-Italy specific information, if present in the certificate
        /// </summary>
        public PkiItalyModel PkiItaly { get; set; }

        public PkiArgentinaModel PkiArgentina { get; set; }

        public PkiEcuadorModel PkiEcuador { get; set; }

        public PkiParaguayModel PkiParaguay { get; set; }

        public PkiPeruModel PkiPeru { get; set; }
    }

    /// <summary>
    /// ICP-Brasil certificate fields; each is null when absent from the certificate. The names
    /// follow the Brazilian field names.
    /// </summary>
    public class PkiBrazilModel {
        public string CPF { get; set; }
        public string CNPJ { get; set; }
        public string Responsavel { get; set; }
        public string NomeSocial { get; set; }
        public string DateOfBirth { get; set; }
        public IcpBrasilCertificateFields.CertificateTypes CertificateType { get; set; }
        public bool IsAplicacao { get; set; }
        public bool IsPessoaFisica { get; set; }
        public bool IsPessoaJuridica { get; set; }
        public bool IsSeloEletronico { get; set; }
        public string CompanyName { get; set; }
        public string Nis { get; set; }
        public string RgEmissor { get; set; }
        public string RgEmissorUF { get; set; }
        public string RgNumero { get; set; }
        public string OabNumero { get; set; }
        public string OabUF { get; set; }
    }

    /// <summary>
    /// Italian fiscal code taken from the certificate, when present.
    /// </summary>
    public class PkiItalyModel {
        public string CodiceFiscale { get; set; }
    }
}
