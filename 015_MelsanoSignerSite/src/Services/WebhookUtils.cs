/*
 * Serializes webhook objects to JSON with camelCase property names and enums written as names
 * instead of numbers. Unlike WhatsappMessageSerializer's settings, null properties are kept in the
 * output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services
{
	public static class WebhookUtils
	{
		public static string Serialize(object obj)
		{
			var settings = new JsonSerializerSettings()
			{
				Converters = new List<JsonConverter> {
					new StringEnumConverter(),
				},
				ContractResolver = new DefaultContractResolver
				{
					NamingStrategy = new CamelCaseNamingStrategy()
				},
			};

			return JsonConvert.SerializeObject(obj, settings);
		}
	}
}
