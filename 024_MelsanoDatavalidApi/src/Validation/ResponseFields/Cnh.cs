namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    /// <summary>
    /// Older CNH result: true/false for each field, with similarity from 0 to 1 only for the name
    /// and the observations. Null means the field was not compared.
    /// </summary>
    public class Cnh
    {
        /// <summary>
        /// Nome
        /// </summary>
        public bool? Nome { get; set; }
        /// <summary>
        /// Categoria
        /// </summary>
        public bool? Categoria { get; set; }
        /// <summary>
        /// Observações
        /// </summary>
        public bool? Observacoes { get; set; }
        /// <summary>
        /// NomeSimilaridade
        /// </summary>
        public float? NomeSimilaridade { get; set; }
        /// <summary>
        /// NumeroRegistro
        /// </summary>
        public bool? NumeroRegistro { get; set; }
        /// <summary>
        /// DataPrimeiraHabilitacao
        /// </summary>
        public bool? DataPrimeiraHabilitacao { get; set; }
        /// <summary>
        /// DataValidade
        /// </summary>
        public bool? DataValidade { get; set; }
        /// <summary>
        /// RegistroNacionalEstrangeiro
        /// </summary>
        public bool? RegistroNacionalEstrangeiro { get; set; }
        /// <summary>
        /// DataUltimaEmissao
        /// </summary>
        public bool? DataUltimaEmissao { get; set; }
        /// <summary>
        /// CodigoSituacao
        /// </summary>
        public bool? CodigoSituacao { get; set; }
        /// <summary>
        /// PossuiImpedimento
        /// </summary>
        public bool? PossuiImpedimento { get; set; }
        /// <summary>
        /// ObservacoesSimilaridade
        /// </summary>
        public float? ObservacoesSimilaridade { get; set; }
    }
}
