/*
 * Input for registering a consent: the holder's CPF, use case, consenting CNPJ, request, answer
 * and expiry times, collection method and an external reference. ToString lists only the CPF, use
 * case, CNPJ and reference, leaving out the dates and collection method.
 */
using System;
using System.Collections.Generic;

namespace Melsano.PgccService
{
	public class RegisterConsentRequest
	{
		public String Cpf { get; set; }

		public String UseCaseId { get; set; }

		public String AnuenteCnpj { get; set; }

		public DateTimeOffset? RequestedAt { get; set; }

		public DateTimeOffset? AnsweredAt { get; set; }

		public DateTimeOffset? ExpiresAt { get; set; }

		public String CollectionMethod { get; set; }

		public String ExternalReferenceId { get; set; }


		/// <summary>
		/// Redacts by default, so the CPF appears only as its length, such as "[REDACTED] (11
		/// characters)".
		/// </summary>
		public override String ToString() => this.ToString(true);


		public String ToString(bool redactSensitiveData)
		{
			var fields = new List<string>()
			{
				"Cpf: " + PgccServiceUtil.GetFieldValue(this.Cpf, redactSensitiveData),
				"UseCaseId: " + PgccServiceUtil.GetFieldValue(this.UseCaseId),
				"AnuenteCnpj: " + PgccServiceUtil.GetFieldValue(this.AnuenteCnpj),
				"ExternalReferenceId: " + PgccServiceUtil.GetFieldValue(this.ExternalReferenceId)
			};

			return "RegisterConsentRequest: { " + String.Join(", ", fields) + " }";
		}
	}
}
