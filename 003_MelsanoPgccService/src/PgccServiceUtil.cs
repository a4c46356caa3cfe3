/*
 * Shared helpers for JSON serialization with one fixed Json.NET setup and for tagging exceptions
 * whose outcome is unknown. They also render field values for logs with optional redaction, mask
 * long digit runs in API error text, pull a readable error from a response body, and check a CPF's
 * two check digits. Regexes run with a 100 ms timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Melsano.PgccService
{
	internal static class PgccServiceUtil
	{
		public static String SerializeJson(object value)
		{
			using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
			{
				Json.Serialize(stringWriter, value);

				return stringWriter.ToString();
			}
		}


		public static T DeserializeJson<T>(String json)
		{
			// A null string is read as empty text.
			using (var reader = new JsonTextReader(new StringReader(json ?? "")))
			{
				return Json.Deserialize<T>(reader);
			}
		}


		private const string OutcomeUnknownKey = "Melsano.PgccService.OutcomeUnknown";

		private const string REDACTED = "[REDACTED]";


		/// <summary>
		/// Always returns false, so when used as a catch filter it tags the exception and lets it
		/// keep propagating.
		/// </summary>
		public static Boolean MarkOutcomeUnknown(Exception e)
		{
			e.Data[OutcomeUnknownKey] = true;

			return false;
		}


		/// <summary>
		/// Null-safe, and only the key's presence matters, not its stored value.
		/// </summary>
		public static Boolean IsMarkedOutcomeUnknown(Exception e) => (e?.Data.Contains(OutcomeUnknownKey) == true);


		/// <summary>
		/// Blank or whitespace input gives null. Otherwise the text is trimmed and its punctuation
		/// stripped.
		/// </summary>
		public static string RemovePunctuationOrNull(this string s) =>
			!string.IsNullOrWhiteSpace(s) ? PgccServiceUtil.RemovePunctuation(s.Trim()) : null;


		public static string GetFieldValue(object value, bool redact = false)
		{
			if (value == null)
			{
				return "(null)";
			}

			// Strings and byte arrays are handled before IEnumerable because both are enumerable
			// and would otherwise be listed element by element. A redacted string shows only its
			// length, such as "[REDACTED] (11 characters)".
			if (value is string stringValue)
			{
				return (!redact) ? "'" + stringValue + "'" : RedactedValue(stringValue.Length);
			}

			if (value is byte[] byteArrayValue)
			{
				return (!redact) ? Convert.ToBase64String(byteArrayValue) : RedactedValue(byteArrayValue.Length, "bytes");
			}

			// Items are formatted recursively with the same redact flag, so nested lists are
			// redacted too.
			if (value is IEnumerable enumerableValue)
			{
				var values = new List<string>();

				foreach (var v in enumerableValue)
				{
					values.Add(PgccServiceUtil.GetFieldValue(v, redact));
				}

				return "[ " + String.Join(", ", values) + " ]";
			}

			// Any other value is shown through ToString, or replaced entirely when redacting.
			return (!redact) ? value.ToString() : REDACTED;


			// --------------------------------------------------------------------------------------
			// Local function(s)
			// --------------------------------------------------------------------------------------

			static string RedactedValue(int length, string suffix = "characters")
			{
				return $"{REDACTED} ({length} {suffix})";
			}
		}


		public static string MaskDocuments(string s)
		{
			if (s == null)
			{
				return null;
			}


			try
			{
				// A match must start and end with a digit and be at least 11 characters long. It
				// is redacted only when it holds 11 or more digits, so "12-34-56-78" (8 digits)
				// stays, while "1234 5678 901" is replaced.
				return DocumentLike.Replace(
					s,
					m => (m.Value.Count(Char.IsDigit) >= 11) ? REDACTED : m.Value
				);
			}
			catch (RegexMatchTimeoutException)
			{
				// On a regex timeout the whole text is replaced, keeping only its length.
				return $"{REDACTED} ({s.Length} characters)";
			}
		}


		public static string GetApiErrorMessage(string rawResponse)
		{
			if (String.IsNullOrWhiteSpace(rawResponse))
			{
				return "(empty response body)";
			}


			JObject json;

			try
			{
				// Non-object JSON, such as an array, also throws a JsonException here and is
				// reported the same way.
				json = JObject.Parse(rawResponse);
			}
			catch (JsonException)
			{
				return "(response body is not a JSON object)";
			}


			// Fields are tried in the order message, title, error, and missing or JSON-null
			// entries are dropped.
			var values = new[] { "message", "title", "error" }
				.Select(f => json[f])
				.Where(t => t != null && t.Type != JTokenType.Null)
				.ToList();

			if (values.Count == 0)
			{
				return "(no message in the response body)";
			}


			foreach (var value in values)
			{
				// A non-empty array counts only if every item is a string, and it is returned as
				// compact JSON such as ["a","b"]. Empty or mixed arrays, objects and whitespace
				// values fall through to the next field.
				if (value is JArray array && array.Count > 0)
				{
					if (array.All(item => item.Type == JTokenType.String))
					{
						return MaskDocuments(array.ToString(Formatting.None));
					}
				}
				else if (value is JValue && !String.IsNullOrWhiteSpace(value.ToString()))
				{
					return MaskDocuments(value.ToString());
				}
			}


			return "(the message in the response body is not text)";
		}


		public static String RemovePunctuation(this string s)
		{
			return new string(s.Where(c => !char.IsPunctuation(c)).ToArray());
		}


		public static bool IsValidCpf(string cpf)
		{
			if (String.IsNullOrWhiteSpace(cpf))
			{
				return true;
			}


			cpf = RemovePunctuation(cpf.Trim());

			// After trimming and stripping punctuation, exactly 11 ASCII digits must remain.
			// Spaces or letters make it fail.
			if (!Regex.IsMatch(cpf, @"^[0-9]{11}$", RegexOptions.None, RegexTimeout))
			{
				return false;
			}


			var digits = cpf.Select(c => c - '0').ToList();

			// A sequence of one repeated digit satisfies the check-digit math, so it is rejected
			// first.
			if (digits.All(d => d == digits[0]))
			{
				return false;
			}


			{
				// The first check digit applies weights 10 down to 2 to the first nine digits. For
				// example, a sum of 162 gives 162 % 11 = 8, so rest is 11 - 8 = 3 and digits[9]
				// must be 3. Remainders of 0 or 1 make rest 11 or 10, which become 0.
				int MultiplySum(int i) => digits[i] * (10 - i);

				var rest = 11 - (Enumerable.Range(0, 9).Select(MultiplySum).Sum() % 11);

				if (rest >= 10)
				{
					rest = 0;
				}

				if (digits[9] != rest)
				{
					return false;
				}
			}


			{
				// The second check digit applies weights 11 down to 2 to the first ten digits,
				// including the first check digit.
				int MultiplySum(int i) => digits[i] * (11 - i);

				var rest = 11 - (Enumerable.Range(0, 10).Select(MultiplySum).Sum() % 11);

				if (rest >= 10)
				{
					rest = 0;
				}

				if (digits[10] != rest)
				{
					return false;
				}
			}


			return true;
		}


		/// <summary>
		/// CheckAdditionalContent makes any trailing text after the JSON value an error. Unknown
		/// members are ignored, and nulls are written out.
		/// </summary>
		private static readonly JsonSerializer Json = JsonSerializer.Create(
			new JsonSerializerSettings()
			{ /*
			  *  Based on Json.NET and its default settings:
			  */
				CheckAdditionalContent = true,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				NullValueHandling = NullValueHandling.Include,
				DateParseHandling = DateParseHandling.DateTime,
				DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				ContractResolver = new DefaultContractResolver()
			}
		);


		private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(100);

		private static readonly Regex DocumentLike = new(@"\d[\d./ -]{9,}\d", RegexOptions.None, RegexTimeout);
	}
}
