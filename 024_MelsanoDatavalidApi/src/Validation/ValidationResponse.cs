using Melsano.Datavalid.Api.Validation.ResponseFields;

namespace Melsano.Datavalid.Api.Validation
{
    /// <summary>
    /// Per-field result of a pre-V5 validation. For a nullable flag, null means the field was not
    /// requested and false means it did not match. CpfDisponivel is a plain bool, so if the service
    /// leaves it out it reads as false. Similarity values run from 0 to 1.
    /// </summary>
    public class ValidationResponse
    {
        /// <summary>
        /// true se nome foi validado; false se o nome não foi validado; null se a validação não foi solicitada
        /// </summary>
        public bool? Nome { get; set; }
        /// <summary>
        /// true se sexo foi validado; false se o sexo não foi validado; null se a validação não foi solicitada.
        /// </summary>
        public bool? Sexo { get; set; }
        /// <summary>
        /// true se nascionalidade foi validado; false se o nacionalidade não foi validado; null se a validação não foi solicitada.
        /// </summary>
        public bool? Nacionalidade { get; set; }
        /// <summary>
        /// Dependendo do tipo validado, possuirá nome da mâe e nome do pai.
        /// </summary>
        public Filiacao Filiacao { get; set; }
        /// <summary>
        /// Dependendo da bilhetagem, validação de cnh incompleta ou completa.
        /// </summary>
        public Cnh Cnh { get; set; }
        /// <summary>
        /// Dependendo da bilhetagem, validação de documento incompleta ou completa.
        /// </summary>
        public Documento Documento { get; set; }
        /// <summary>
        /// Dependendo da bilhetagem, validação de endereço incompleta ou completa.
        /// </summary>
        public Endereco Endereco { get; set; }
        /// <summary>
        /// true se cpf está disponível na receita federal; false se não está disponível na receita federal.
        /// </summary>
        public bool CpfDisponivel { get; set; }
        /// <summary>
        /// Valor numérico de similaridade entre 0 (nenhuma similaridade) e 1 (máxima similaridade)
        /// </summary>
        public float? NomeSimilaridade { get; set; }
        /// <summary>
        /// Data de nascimento no formato ISO_8601. true se data de nascimento foi validado; false se a data de nascimento não foi validado; null se a validação não foi solicitada.
        /// </summary>
        public bool? DataNascimento { get; set; }
        /// <summary>
        /// Situação cadastral do cpf
        /// </summary>
        public bool? SituacaoCpf { get; set; }
        /// <summary>
        /// Resposta para validação biométrica parcial, bilhetagem 19, 20 e 23.
        /// </summary>
        public BiometriaFacial BiometriaFace { get; set; }
        /// <summary>
        /// Resposta para validação biométrica completo, bilhetagem  21, 22 e 24.
        /// </summary>
        public BiometriaDigital BiometriaDigital { get; set; }
    }

    /// <summary>
    /// V3 result adds CnhDisponivel. Like CpfDisponivel it is not nullable, so a missing value
    /// deserializes as false.
    /// </summary>
    public class ValidationResponseV3 : ValidationResponse
    {
        /// <summary>
        /// Disponibilidade da cnh
        /// </summary>
        public bool CnhDisponivel { get; set; }
    }
}
