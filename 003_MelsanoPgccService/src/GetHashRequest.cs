/*
 * Input for a hash request, whose parameterless ToString is what PgccServiceGetHashException
 * embeds in its message.
 */
using System.Collections.Generic;

namespace Melsano.PgccService
{
	public class GetHashRequest
	{
		public string Cpf { get; set; }

		public UserTypes UserType { get; set; }

		public string UseCaseId { get; set; }

		public string AnuenteCnpj { get; set; }

		public string ConsentId { get; set; }

		public string ExternalReferenceId { get; set; }

		public override string ToString()
		{
			// Defaults to redaction, so interpolating a request always passes redactSensitiveData
			// true.
			return ToString(redactSensitiveData: true);
		}

		public string ToString(bool redactSensitiveData)
		{
			// Only Cpf and ExternalReferenceId are printed; UserType, UseCaseId, AnuenteCnpj and
			// ConsentId are left out of the text.
			List<string> properties = new List<string>()
			{
				$"Cpf: {PgccServiceUtil.GetFieldValue(Cpf, redactSensitiveData)}",
				$"ExternalReferenceId: {PgccServiceUtil.GetFieldValue(ExternalReferenceId, redact: false)}",
			};
			return $"GetHashRequest: {{ {string.Join(", ", properties)} }}";
		}
	}
}
