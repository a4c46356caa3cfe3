/*
 * Input for a consent status lookup, whose parameterless ToString is what
 * PgccServiceGetConsentStatusException embeds in its message.
 */
using System.Collections.Generic;

namespace Melsano.PgccService
{
	public class GetConsentStatusRequest
	{
		public string Cpf { get; set; }

		public string UseCaseId { get; set; }

		public string AnuenteCnpj { get; set; }

		public string ConsentId { get; set; }

		public override string ToString()
		{
			// Defaults to redaction, so string interpolation of a request always passes
			// redactSensitiveData true.
			return ToString(redactSensitiveData: true);
		}

		public string ToString(bool redactSensitiveData)
		{
			// Only Cpf follows the flag; UseCaseId, AnuenteCnpj and ConsentId are always written
			// with redact false.
			List<string> properties = new List<string>()
			{
				$"Cpf: {PgccServiceUtil.GetFieldValue(Cpf, redactSensitiveData)}",
				$"UseCaseId: {PgccServiceUtil.GetFieldValue(UseCaseId, redact: false)}",
				$"AnuenteCnpj: {PgccServiceUtil.GetFieldValue(AnuenteCnpj, redact: false)}",
				$"ConsentId: {PgccServiceUtil.GetFieldValue(ConsentId, redact: false)}",
			};
			return $"GetConsentStatusRequest: {{ {string.Join(", ", properties)} }}";
		}
	}
}
