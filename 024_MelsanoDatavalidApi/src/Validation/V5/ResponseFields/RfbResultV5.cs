using Newtonsoft.Json;

namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    /// <summary>
    /// RFB result. NomeSocialSimilaridade stays null when the person has no social name, so null
    /// there is not a failed match. The remaining flags are true on a match and false otherwise.
    /// SituacaoCpf reports whether the status sent matches, not the status itself.
    /// </summary>
    public class RfbResultV5
    {
        /// <summary>
        /// Nome completo da pessoa na RFB. Verifica a similaridade entre o nome da pessoa informado na entrada com o nome da pessoa na RFB.
        /// </summary>
        public float? NomeSimilaridade { get; set; }
        /// <summary>
        /// Nome social da pessoa na RFB. Verifica a similaridade entre o nome social da pessoa informado na entrada com o nome social da pessoa na RFB.
        /// Caso a pessoa não possua nome social então este campo não retorna valor.
        /// </summary>
        public float? NomeSocialSimilaridade { get; set; }
        /// <summary>
        /// Indica se a situação cadastral de CPF informada na entrada confere com a situação cadastral do CPF informado (True).
        /// Caso não confira então é retornado False.
        /// A situação cadastral do CPF pode assumir os valores REGULAR, CANCEL_MULT, SUSPENSA, TITULAR_FALECIDO, PENDENTE_REGULARIZACAO e NULA.
        /// </summary>
        public bool? SituacaoCpf { get; set; }
        /// <summary>
        /// Indica se a data de nascimento informada na entrada confere com a data de nascimento do CPF informado (True).
        /// Caso não confira então é retornado False.
        /// </summary>
        public bool? DataNascimento { get; set; }
        /// <summary>
        /// Indica se a data de inscrição do CPF informada na entrada confere com a data de inscrição do CPF informado (True).
        /// Caso não confira então é retornado False.
        /// </summary>
        public bool? DataInscricaoCpf { get; set; }
    }
}
