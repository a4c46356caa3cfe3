/*
 * Flattens PKI Brazil certificate data into the obsolete PkiBrazil property on Certificate. It is
 * built either from the older fields model, where the birth date arrives as text and is parsed, or
 * from decoded PkiBrazilCertificateParameters, where it is already a DateTime?.
 */
using System;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Client
{
    public class PkiBrazilCertificateFields
    {
        public string Cpf { get; set; }
        public string Cnpj { get; set; }
        /// <summary>
        /// Comes from model.Responsavel in the first constructor and from certParams.Name in the
        /// second.
        /// </summary>
        public string Responsavel { get; set; }
        public string CompanyName { get; set; }
        public DateTime? BirthDate { get; set; }
        public string OabUF { get; set; }
        public string OabNumero { get; set; }
        public string RGEmissor { get; set; }
        public string RGEmissorUF { get; set; }
        public string RGNumero { get; set; }

        internal PkiBrazilCertificateFields(PkiBrazilCertificateFieldsModel model)
        {
            Responsavel = model.Responsavel;
            Cpf = model.Cpf;
            Cnpj = model.Cnpj;
            // A null birth date stays null. Other text is parsed with DateTime.Parse, using the
            // current culture, and text that cannot be parsed throws FormatException.
            BirthDate = model.BirthDate == null ? null : DateTime.Parse(model.BirthDate);
            CompanyName = model.CompanyName;
            OabUF = model.OabUF;
            OabNumero = model.OabNumero;
            RGNumero = model.RGNumero;
            RGEmissor = model.RGEmissor;
            RGEmissorUF = model.RGEmissorUF;
        }

        internal PkiBrazilCertificateFields(PkiBrazilCertificateParameters certParams)
        {
            // The parameters' Name maps onto Responsavel here.
            Responsavel = certParams.Name;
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
