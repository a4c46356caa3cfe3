using Melsano.SerproClient.Api.Answer;
using Melsano.SerproClient.Api.Result;
using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.PFFaceV2
{
    /// <summary>
    /// Keys mirror PFFaceV2Answer one to one. Each claimed value in the query has a flag or a
    /// nested result here under the same JSON name.
    /// </summary>
    public class PFFaceV2Result
    {
        /// <summary>
        /// <code>true</code> caso o nome completo informado na consulta corresponde ao disponível na base da RFB ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("nome")]
        public bool? Nome { get; set; }
        /// <summary>
        /// Variável baseada na comparação de similaridade entre o nome informado na consulta e o nome na base de dados.
        /// </summary>
        [JsonProperty("nomeSimilaridade")]
        public Nullable<float> NomeSimilaridade { get; set; }
        /// <summary>
        /// <code>true</code> caso o sexo informado corresponde ao sexo no CPF ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("sexo")]
        public Nullable<bool> Sexo { get; set; }
        /// <summary>
        /// <code>true</code> caso a data de nascimento informada na consulta corresponde à disponível na base da RFB ou <code>false</code> caso contrário.
        /// </summary>
        [JsonProperty("dataNascimento")]
        public Nullable<bool> DataNascimento { get; set; }
        /// <summary>
        /// Nullable like the other flags, so an omitted value stays null rather than false.
        /// </summary>
        [JsonProperty("situacaoCpf")]
        public Nullable<bool> SituacaoCpf { get; set; }
        /// <summary>
        /// Nested results stay null when their key is absent from the response. Check them before
        /// reading their members.
        /// </summary>
        [JsonProperty("filiacao")]
        public FiliacaoResult Filiacao { get; set; }
        [JsonProperty("nacionalidade")]
        public Nullable<bool> Nacionalidade { get; set; }
        [JsonProperty("endereco")]
        public EnderecoResult Endereco { get; set; }
        [JsonProperty("documento")]
        public DocumentoResult Documento { get; set; }
        [JsonProperty("cnh")]
        public CNHResult Cnh { get; set; }
        [JsonProperty("biometriaFace")]
        public FaceResult BiometriaFace { get; set; }
    }
}
