/*
 * Json.NET data shapes for the OpenConsent API. They cover an auth exchange, requests to create a
 * hash, register an active consent and query a consent, and responses whose event payload carries
 * a "mensagem" value that may or may not be text. JSON names are Portuguese, while the C# property
 * names are English.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melsano.PgccService.OpenConsent
{
	internal class AuthRequestDto
	{
		[JsonProperty("cnpj")]
		public String Cnpj { get; set; }

		[JsonProperty("secret")]
		public String Secret { get; set; }
	}


	internal class AuthResponseDto
	{
		[JsonProperty("access_token")]
		public String AccessToken { get; set; }

		[JsonProperty("token_type")]
		public String TokenType { get; set; }

		[JsonProperty("expires_in")]
		public Int64 ExpiresIn { get; set; }

		[JsonProperty("issued_at")]
		public DateTimeOffset? IssuedAt { get; set; }
	}


	internal class CreateHashRequestDto
	{
		[JsonProperty("idCasoDeUso")]
		public String UseCaseId { get; set; }

		/// <summary>
		/// NullValueHandling.Ignore drops "cpf" from the JSON when it is null instead of sending
		/// null, and the same applies to "anuente" below.
		/// </summary>
		[JsonProperty("cpf", NullValueHandling = NullValueHandling.Ignore)]
		public String Cpf { get; set; }

		[JsonProperty("anuente", NullValueHandling = NullValueHandling.Ignore)]
		public String AnuenteCnpj { get; set; }

		[JsonProperty("externalReferenceId")]
		public String ExternalReferenceId { get; set; }
	}


	internal class CreateActiveConsentRequestDto
	{
		[JsonProperty("cpfTitular")]
		public String Cpf { get; set; }


		[JsonProperty("idCasoDeUso")]
		public String UseCaseId { get; set; }


		[JsonProperty("anuente", NullValueHandling = NullValueHandling.Ignore)]
		public String AnuenteCnpj { get; set; }


		/// <summary>
		/// These dates are not nullable, so an unset one serializes as DateTimeOffset.MinValue
		/// rather than being omitted.
		/// </summary>
		[JsonProperty("dataPedidoConsentimento")]
		public DateTimeOffset RequestedAt { get; set; }


		[JsonProperty("dataRespostaConsentimento")]
		public DateTimeOffset AnsweredAt { get; set; }


		[JsonProperty("dataExpiracaoConsentimento")]
		public DateTimeOffset ExpiresAt { get; set; }


		[JsonProperty("meioColetaConsentimento")]
		public String CollectionMethod { get; set; }


		[JsonProperty("externalReferenceId")]
		public String ExternalReferenceId { get; set; }
	}


	/// <summary>
	/// Inherits the "mensagem" field, so a consent-created payload exposes the consent id, the
	/// status and any message.
	/// </summary>
	internal class ConsentCreatedDataDto : EventDataDto
	{
		[JsonProperty("idConsentimento")]
		public String ConsentId { get; set; }


		[JsonProperty("status")]
		public String Status { get; set; }
	}


	internal class GetConsentRequestDto
	{
		[JsonProperty("cpfTitular")]
		public String Cpf { get; set; }


		[JsonProperty("idCasoDeUso")]
		public String UseCaseId { get; set; }


		[JsonProperty("anuente", NullValueHandling = NullValueHandling.Ignore)]
		public String AnuenteCnpj { get; set; }
	}


	internal class GetConsentResponseDto
	{
		[JsonProperty("idCasoDeUso")]
		public String UseCaseId { get; set; }


		[JsonProperty("event")]
		public String Event { get; set; }


		/// <summary>
		/// Typed as the base EventDataDto, so only "mensagem" is read from this payload and its
		/// other fields are ignored.
		/// </summary>
		[JsonProperty("data")]
		public EventDataDto Data { get; set; }


		[JsonProperty("status")]
		public String Status { get; set; }


		[JsonProperty("dataSolicitacao")]
		public JToken RequestedAt { get; set; }	// If the consent doesn't exist, the value of this field can be an 'empty object'

	}


	/// <summary>
	/// Generic wrapper for an event whose data type the caller chooses. The constraint to
	/// EventDataDto keeps Message available.
	/// </summary>
	internal class SyncEventDto<TData> where TData : EventDataDto
	{
		[JsonProperty("event")]
		public String Event { get; set; }


		[JsonProperty("data")]
		public TData Data { get; set; }
	}


	internal class EventDataDto
	{
		/// <summary>
		/// Kept as a raw JToken because "mensagem" may arrive as text or as another JSON type.
		/// </summary>
		[JsonProperty("mensagem")]
		public JToken RawMessage { get; set; }


		/// <summary>
		/// Gives the text only when the token is a JSON string. Objects, arrays, numbers or a
		/// missing field give null.
		/// </summary>
		[JsonIgnore]
		public String Message => (this.RawMessage?.Type == JTokenType.String) ? (String)this.RawMessage : null;
	}
}
