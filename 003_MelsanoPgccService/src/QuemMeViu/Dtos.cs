/*
 * Json.NET shapes for the QuemMeViu consent-hash call. The request body holds document numbers,
 * user and subject type, the use case, and an optional consent id and callback. The response holds
 * an id, a query hash, a status and critique text.
 */
using System;

using Newtonsoft.Json;

namespace Melsano.PgccService.QuemMeViu
{
	internal class ConsentimentoHashCienciaDto
	{
		[JsonProperty("cpf_cnpj")]
		public String CpfCnpj { get; set; }

		[JsonProperty("tipo_de_usuario")]
		public UserTypes UserType { get; set; }

		// This seems to always be required:
		[JsonProperty("tipo_titular")]
		public SubjectsTypes SubjectType { get; set; } = SubjectsTypes.Individual;

		/// <summary>
		/// Not marked to ignore nulls, so a null value is sent as JSON null. The provider fills in
		/// an empty string for direct users.
		/// </summary>
		[JsonProperty("cnpj_anuente")]
		public String AnuenteCnpj { get; set; }

		[JsonProperty("cnpj_provedor")]
		public String DataProviderCnpj { get; set; }

		[JsonProperty("template_id")]
		public String UseCaseId { get; set; }

		/// <summary>
		/// Omitted from the JSON when null, as is "callback".
		/// </summary>
		[JsonProperty("id_consentimento", NullValueHandling = NullValueHandling.Ignore)]
		public String ConsentId { get; set; }

		[JsonProperty("callback", NullValueHandling = NullValueHandling.Ignore)]
		public String Callback { get; set; }
	}


	internal class ConsentimentoHashCienciaResponseDto
	{
		[JsonProperty("id")]
		public String Id { get; set; }

		[JsonProperty("numero_hash_consulta")]
		public String QueryHash { get; set; }

		[JsonProperty("status")]
		public String Status { get; set; }

		[JsonProperty("critica")]
		public String Critique { get; set; }
	}
}
