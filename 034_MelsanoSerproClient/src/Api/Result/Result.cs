using Melsano.SerproClient.Api.Answer;
using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.Result
{
    /// <summary>
    /// Every flag is nullable, so an absent or JSON null field stays null and can be told apart
    /// from an explicit false mismatch. Callers need to treat null as "not reported", not as "did
    /// not match".
    /// </summary>
    public class DocumentoResult
    {
        /// <summary>
        /// <code>true</code> caso o tipo corresponde ao informado na consulta ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("tipo")]
        public bool? Tipo { get; set; }
        /// <summary>
        /// <code>true</code> caso o número do documento corresponde ao informado na consulta ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("numero")]
        public Nullable<bool> Numero { get; set; }
        /// <summary>
        /// <code>true</code> caso o orgão expedidor do documento corresponde ao informado na consulta ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("orgaoExpedidor")]
        public Nullable<bool> OrgaoExpedidor { get; set; }
        /// <summary>
        /// <code>true</code> caso a UF do orgão expedidor corresponde à informada na consulta ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("ufExpedidor")]
        public Nullable<bool> UfExpedidor { get; set; }
    }
    /// <summary>
    /// Disponivel is a plain bool: a missing key leaves it false, the same as an explicit false,
    /// and a JSON null fails deserialization under default settings. Probabilidade and Similaridade
    /// are nullable, so they stay null when the service omits them.
    /// </summary>
    public class FaceResult
    {
        /// <summary>
        /// <code>true</code> caso a biometria de face está disponível para confrontação ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("disponivel")]
        public bool Disponivel { get; set; }
        /// <summary>
        /// Variável baseada na comparação de similaridade entre a face apresentada na consulta e as faces no Biobase.
        /// </summary>
        [JsonProperty("probabilidade")]
        public Nullable<Probabilidade> Probabilidade { get; set; }
        /// <summary>
        /// Variável baseada na comparação de similaridade entre a face apresentada na consulta e as faces no Biobase.
        /// </summary>
        [JsonProperty("similaridade")]
        public Nullable<float> Similaridade { get; set; }
    }
    /// <summary>
    /// Each parent has a match flag and a similarity score. All four are nullable, so a name the
    /// service did not compare stays null rather than false or zero.
    /// </summary>
    public class FiliacaoResult
    {
        /// <summary>
        /// <code>true</code> caso o nome da mãe corresponde ao informado na consulta ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("nomeMae")]
        public Nullable<bool> NomeMae { get; set; }
        /// <summary>
        /// Variável baseada na comparação de similaridade entre o nome da mãe informado na consulta e o nome da mãe na base de dados.
        /// </summary>
        [JsonProperty("nomeMaeSimilaridade")]
        public Nullable<float> NomeMaeSimilaridade { get; set; }
        /// <summary>
        /// <code>true</code> caso o nome da pais corresponde ao informado na consulta ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("nomePai")]
        public Nullable<bool> NomePai { get; set; }
        /// <summary>
        /// Variável baseada na comparação de similaridade entre o nome da pais informado na consulta e o nome da pai na base de dados.
        /// </summary>
        [JsonProperty("nomePaiSimilaridade")]
        public Nullable<float> NomePaiSimilaridade { get; set; }
    }
}
