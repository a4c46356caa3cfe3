/*
 * Flattens PKI Brazil order data into Order's obsolete PkiBrazil property. It takes the same
 * fields as PkiBrazilCertificateFields except Responsavel, and it is built from either the older
 * fields model or decoded PkiBrazilCertificateParameters.
 */
using System;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Client
{
    public class PkiBrazilOrderFields
    {
        public string Cpf { get; set; }
        public string Cnpj { get; set; }
        public string CompanyName { get; set; }
        public DateTime? BirthDate { get; set; }
        public string OabUF { get; set; }
        public string OabNumero { get; set; }
        public string RGEmissor { get; set; }
        public string RGEmissorUF { get; set; }
        public string RGNumero { get; set; }

        internal PkiBrazilOrderFields(PkiBrazilOrderFieldsModel model)
        {
            Cpf = model.Cpf;
            Cnpj = model.Cnpj;
            // A null birth date stays null, while text is parsed with DateTime.Parse in the
            // current culture and throws FormatException when invalid.
            BirthDate = model.BirthDate == null ? null : DateTime.Parse(model.BirthDate);
            CompanyName = model.CompanyName;
            OabUF = model.OabUF;
            OabNumero = model.OabNumero;
            RGNumero = model.RGNumero;
            RGEmissor = model.RGEmissor;
            RGEmissorUF = model.RGEmissorUF;
        }
        /// <summary>
        /// The birth date already comes typed from the decoded parameters, so no parsing happens.
        /// </summary>
        internal PkiBrazilOrderFields(PkiBrazilCertificateParameters certParams)
        {
            Cpf = certParams.Cpf;
            Cnpj = certParams.Cnpj;
            BirthDate = certParams.BirthDate;
            CompanyName = certParams.CompanyName;
            OabUF = certParams.OabUF;
            OabNumero = certParams.OabNumero;
            RGNumero = certParams.RGNumero;
            RGEmissor = certParams.RGEmissor;
            RGEmissorUF = certParams.RGEmissorUF;
        }
    }
}
