/*
 * Optional Cnh fields. The dates are DateTimeOffset?, unlike the DateTime? birth date in
 * BaseValidationRequest, and CodigoSituacao uses SituacaoCnh, whose wire codes differ from its
 * numbers.
 */
using System;

namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class Cnh
    {
        public string Categoria { get; set; }
        public string Observacoes { get; set; }
        public string NumeroRegistro { get; set; }
        public DateTimeOffset? DataPrimeiraHabilitacao { get; set; }
        public DateTimeOffset? DataValidade { get; set; }
        public string RegistroNacionalEstrangeiro { get; set; }
        public DateTimeOffset? DataUltimaEmissao { get; set; }
        public SituacaoCnh? CodigoSituacao { get; set; }
        public bool? PossuiImpedimento { get; set; }
    }
}
