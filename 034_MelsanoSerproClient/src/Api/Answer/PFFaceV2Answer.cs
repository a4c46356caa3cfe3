using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.Answer
{
    /// <summary>
    /// DataNascimento is a DateTime, so its time part and Kind shape the written value. Sexo and
    /// SituacaoCpf are free strings with no checks here.
    /// </summary>
    public class PFFaceV2Answer
    {
        /// <summary>
        /// Nome informado na consulta.
        /// </summary>
        [JsonProperty("nome")]
        public string Nome { get; set; }
        /// <summary>
        /// Sexo informado na consulta.
        /// </summary>
        [JsonProperty("sexo")]
        public string Sexo { get; set; }
        /// <summary>
        /// Data de Nascimento informada na consulta.
        /// </summary>
        [JsonProperty("dataNascimento")]
        public Nullable<DateTime> DataNascimento { get; set; }
        /// <summary>
        /// Situação do CPF informado.
        /// </summary>
        [JsonProperty("situacaoCpf")]
        public string SituacaoCpf { get; set; }
        [JsonProperty("filiacao")]
        public FiliacaoAnswer Filiacao { get; set; }
        /// <summary>
        /// Written as the enum's number unless a string enum converter applies.
        /// </summary>
        [JsonProperty("nacionalidade")]
        public Nullable<Nacionalidade> Nacionalidade { get; set; }
        [JsonProperty("endereco")]
        public EnderecoAnswer Endereco { get; set; }
        [JsonProperty("documento")]
        public DocumentoAnswer Documento { get; set; }
        [JsonProperty("cnh")]
        public CNHV2Answer Cnh { get; set; }
        /// <summary>
        /// Newtonsoft writes byte arrays as base64, so assign the raw photo bytes, not
        /// already-encoded text.
        /// </summary>
        [JsonProperty("biometriaFace")]
        public byte[] BiometriaFace { get; set; }
    }
}
