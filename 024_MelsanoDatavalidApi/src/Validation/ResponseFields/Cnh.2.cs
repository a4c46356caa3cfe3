/*
 * Per-field results for the Cnh fields; each bool? can be true, false or null, three distinct
 * states.
 */
namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class Cnh
    {
        public bool? Nome { get; set; }
        public bool? Categoria { get; set; }
        public bool? Observacoes { get; set; }
        /// <summary>
        /// Only Nome and Observacoes get a float similarity beside their bool; the other fields
        /// report the bool alone.
        /// </summary>
        public float? NomeSimilaridade { get; set; }
        public bool? NumeroRegistro { get; set; }
        public bool? DataPrimeiraHabilitacao { get; set; }
        public bool? DataValidade { get; set; }
        public bool? RegistroNacionalEstrangeiro { get; set; }
        public bool? DataUltimaEmissao { get; set; }
        public bool? CodigoSituacao { get; set; }
        public bool? PossuiImpedimento { get; set; }
        public float? ObservacoesSimilaridade { get; set; }
    }
}
