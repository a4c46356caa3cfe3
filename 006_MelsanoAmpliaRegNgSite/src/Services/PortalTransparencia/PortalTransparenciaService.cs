/*
 * Queries the Portal da Transparência data API for PEP records matching a CPF. The constructor
 * takes the injected HttpClient and sets its base address and timeout from
 * PortalTransparenciaConfig. ListPepsByCpfAsync then sends one GET per call with the API key
 * header and deserializes the JSON array into PortalTransparenciaPep objects.
 */
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.PortalTransparencia
{
    /// <summary>
    /// Maps one element of the API's JSON array; every field, dates included, is kept as the raw
    /// string received.
    /// </summary>
    public class PortalTransparenciaPep
    {
        [JsonProperty("cpf")]
        public string Cpf { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("sigla_funcao")]
        public string SiglaFuncao { get; set; }

        [JsonProperty("descricao_funcao")]
        public string DescricaoFuncao { get; set; }

        [JsonProperty("nivel_funcao")]
        public string NivelFuncao { get; set; }

        [JsonProperty("cod_orgao")]
        public string CodOrgao { get; set; }

        [JsonProperty("nome_orgao")]
        public string NomeOrgao { get; set; }

        [JsonProperty("dt_inicio_exercicio")]
        public string DtInicioExercicio { get; set; }

        [JsonProperty("dt_fim_exercicio")]
        public string DtFimExercicio { get; set; }

        [JsonProperty("dt_fim_carencia")]
        public string DtFimCarencia { get; set; }
    }

    public class PortalTransparenciaService
    {
        private const string ApiKeyHeader = "chave-api-dados";

        private readonly IOptions<PortalTransparenciaConfig> config;
        private readonly HttpClient httpClient;

        public PortalTransparenciaService(HttpClient httpClient, IOptions<PortalTransparenciaConfig> config)
        {
            this.config = config;
            // HttpClient rejects BaseAddress and Timeout changes once it has sent a request, so
            // the injected client must not have been used yet.
            this.httpClient = configureHttpClient(httpClient, this.config.Value);
        }

        private static HttpClient configureHttpClient(HttpClient httpClient, PortalTransparenciaConfig config)
        {
            // TrimEnd removes every trailing slash before one is added back, so "v1" and "v1//"
            // both end as "v1/". The relative request path is then appended to the base instead of
            // replacing its last segment.
            httpClient.BaseAddress = new Uri(config.Endpoint.TrimEnd('/') + "/");
            httpClient.Timeout = config.Timeout;
            return httpClient;
        }

        public async Task<List<PortalTransparenciaPep>> ListPepsByCpfAsync(string cpf)
        {
            // Escaping the CPF keeps characters such as '&' from changing the query. Only page 1
            // is requested.
            using var request = new HttpRequestMessage(HttpMethod.Get, $"api-de-dados/peps?cpf={Uri.EscapeDataString(cpf)}&pagina=1");
            request.Headers.Add(ApiKeyHeader, config.Value.ApiKey);

            using var response = await httpClient.SendAsync(request);
            // A non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();

            var responseText = await response.Content.ReadAsStringAsync();
            // A JSON null body deserializes to null and becomes a JsonException, while an empty
            // array comes back as an empty list.
            return JsonConvert.DeserializeObject<List<PortalTransparenciaPep>>(responseText)
                ?? throw new JsonException("Portal da Transparência returned an empty PEP response");
        }
    }
}
