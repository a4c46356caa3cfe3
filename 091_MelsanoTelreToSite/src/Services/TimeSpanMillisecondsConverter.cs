/*
 * Reads and writes TimeSpan and nullable TimeSpan as JSON numbers of milliseconds.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.TelreTo.Site.Services {
	public class TimeSpanMillisecondsConverter : JsonConverter {

		public override bool CanConvert(Type objectType) {
			return (objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			if (value is TimeSpan ts) {
				// The cast truncates fractions: 1.7 ms is written as 1.
				writer.WriteValue((long)ts.TotalMilliseconds);
			} else {
				writer.WriteNull();
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.Null) {
				if (objectType == typeof(TimeSpan)) {
					// A JSON null is allowed only when the target is TimeSpan?.
					throw new JsonSerializationException("Cannot convert null to non-nullable TimeSpan.");
				}

				return null;
			}

			// Accepts integer or float tokens, so 1500 and 1500.5 both parse, the first as 1.5
			// seconds.
			if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float) {
				var milliseconds = Convert.ToDouble(reader.Value);
				return TimeSpan.FromMilliseconds(milliseconds);
			}

			// Strings and any other token type are rejected.
			throw new JsonSerializationException($"Unexpected token {reader.TokenType} when parsing TimeSpan.");
		}
	}
}
