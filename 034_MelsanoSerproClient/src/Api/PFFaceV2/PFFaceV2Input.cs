/*
 * Request body that pairs the CPF key (chave) with the person data to compare (consulta).
 */
using Melsano.SerproClient.Api.Answer;
using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.PFFaceV2
{
    public class PFFaceV2Input
    {
        [JsonProperty("chave")]
        public PFKey Key { get; set; }
        [JsonProperty("consulta")]
        public PFFaceV2Answer Answer { get; set; }
    }
}
