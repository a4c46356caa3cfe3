using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.Answer
{
    /// <summary>
    /// Part of the query. Both dates are DateTimeOffset, so their offset is written with them,
    /// whereas PFFaceV2Answer.DataNascimento is a DateTime. Under default serializer settings,
    /// unset members go out as JSON null.
    /// </summary>
    public class CNHV2Answer
    {   
        /// <summary>
        /// Identificação da CNH
        /// </summary>
        [JsonProperty("numeroRegistro")]
        public string NumeroRegistro { get; set; }
        /// <summary>
        /// Categoria da CNH
        /// </summary>
        [JsonProperty("categoria")]
        public string Categoria { get; set; }
        /// <summary>
        /// Data da primeira habilitação da CNH
        /// </summary>
        [JsonProperty("dataPrimeiraHabilitacao")]
        public DateTimeOffset? DataPrimeiraHabilitacao { get; set; }
        /// <summary>
        /// Data da validade da CNH
        /// </summary>
        [JsonProperty("dataValidade")]
        public DateTimeOffset? DataValidade { get; set; }
        /// <summary>
        /// Código da situação da CNH
        /// </summary>
        /// <example>H</example>
        [JsonProperty("codigoSituacao")]
        public string CodigoSituacao { get; set; }
        /// <summary>
        /// Descrição da situação da CNH
        /// </summary>
        /// <example>HABILITADA</example>
        [JsonProperty("descricaoSituacao")]
        public string DescricaoSituacao { get; set; }

    }
}
