using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Full CNH data for comparison. Dates are DateTime? here, while the older Cnh request uses
    /// DateTimeOffset?, so the values need converting when moving between the two.
    /// </summary>
    public class CnhCompletaValidationV5
    {
        /// <summary>
        /// Número do registro da CNH
        /// </summary>
        public string NumeroRegistro { get; set; }
        /// <summary>
        /// Categoria de habilitação
        /// </summary>
        public string Categoria { get; set; }
        /// <summary>
        /// Situação
        /// </summary>
        public SituacaoCnhV5? Situacao { get; set; }
        /// <summary>
        /// Registro nacional estrangeiro
        /// </summary>
        public string RegistroNacionalEstrangeiro { get; set; }
        /// <summary>
        /// Data da primeira habilitação
        /// </summary>
        public DateTime? DataPrimeiraHabilitacao { get; set; }
        /// <summary>
        /// Data de ultima emissão
        /// </summary>
        public DateTime? DataUltimaEmissao { get; set; }
        /// <summary>
        /// Validade da CNH
        /// </summary>
        public DateTime? DataValidade { get; set; }
        /// <summary>
        /// Possui impedimento
        /// </summary>
        public bool? PossuiImpedimento { get; set; }
        /// <summary>
        /// Observações presentes na CNH
        /// </summary>
        public string Observacoes { get; set; }

    }
}
