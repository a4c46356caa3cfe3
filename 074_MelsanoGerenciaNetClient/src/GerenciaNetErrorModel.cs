/*
 * Maps the API's error JSON, whose fields are partly Portuguese and partly OAuth-style, onto
 * classes read by GerenciaNetClientException.
 */
using Newtonsoft.Json;

namespace Melsano.GerenciaNet.Client;

class GerenciaNetErrorItem
{
	[JsonProperty("chave")]
	public string? Chave { get; set; }

	[JsonProperty("caminho")]
	public string? Caminho { get; set; }

	[JsonProperty("mensagem")]
	public string? Mensagem { get; set; }
}

class GerenciaNetErrorModel
{
	[JsonProperty("nome")]
	public string? Name { get; set; }

	[JsonProperty("mensagem")]
	public string? Message { get; set; }

	[JsonProperty("error")]
	public string? Error { get; set; }

	[JsonProperty("error_description")]
	public string? ErrorDescription { get; set; }

	/// <summary>
	/// Per-field error entries, left null when the body omits the list.
	/// </summary>
	[JsonProperty("erros")]
	public List<GerenciaNetErrorItem>? Erros { get; set; }
}
