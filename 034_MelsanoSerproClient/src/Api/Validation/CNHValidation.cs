/*
 * Input fields for the license part of a validation. When serialized through SerproUtil's
 * settings, the DateTime fields are written as yyyy-MM-dd and null fields are left out.
 */
using System;

namespace Melsano.SerproClient.Api.Validation
{
    public class CNHValidation
    {
        public string NumeroRegistro { get; set; }
        public string Categoria { get; set; }
        public string Situacao { get; set; }
        public string RegistroNacionalEstrangeiro { get; set; }
        public DateTime? DataPrimeiraHabilitacao { get; set; }
        public DateTime? DataUltimaEmissao { get; set; }
        public DateTime? DataValidade { get; set; }
        public bool? PossuiImpedimento { get; set; }
        public string Observacoes { get; set; }
    }
}
