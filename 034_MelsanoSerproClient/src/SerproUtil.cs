/*
 * Shared JSON settings and response handling. Two static settings objects differ only in naming
 * strategy, and GetSerializerSettingFromType picks one. CheckAndDecodeResponseAsync first turns
 * any non-success status into a SerproException through CheckResponseAsync. It then deserializes
 * the body, wrapping parse errors in a FormatException that includes the body text.
 */
using Melsano.SerproClient.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.SerproClient
{
    internal static class SerproUtil
    {
        /// <summary>
        /// Status 422, the only status whose body is parsed into a Violation.
        /// </summary>
        private const HttpStatusCode UnprocessableEntity = (System.Net.HttpStatusCode)422;

        /// <summary>
        /// Dates are written and parsed as yyyy-MM-dd, so time parts are lost. Null properties are
        /// omitted unless a property overrides this.
        /// </summary>
        public static readonly JsonSerializerSettings SnakeSerializerSettings = new JsonSerializerSettings()
        {
            DateFormatString = "yyyy-MM-dd",
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            Formatting = Formatting.Indented
        };

        public static readonly JsonSerializerSettings CamelSerializerSettings = new JsonSerializerSettings()
        {
            DateFormatString = "yyyy-MM-dd",
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// Any value other than Snake or Camel throws ArgumentOutOfRangeException.
        /// </summary>
        public static JsonSerializerSettings GetSerializerSettingFromType(SerializerSettingTypes serializerSettingType)
        {
            if (serializerSettingType == SerializerSettingTypes.Snake)
            {
                return SnakeSerializerSettings;
            }
            else if (serializerSettingType == SerializerSettingTypes.Camel)
            {
                return CamelSerializerSettings;
            }
            throw new ArgumentOutOfRangeException(nameof(serializerSettingType));
        }

        public static async Task<T> CheckAndDecodeResponseAsync<T>(HttpResponseMessage message, SerializerSettingTypes serializerSettingType)
        {
            await CheckResponseAsync(message);
            // Reached only for success statuses, because CheckResponseAsync throws otherwise.
            string content = await message.Content.ReadAsStringAsync();
            try
            {
                // An empty body deserializes to the type's default, null for classes, rather than
                // throwing.
                return JsonConvert.DeserializeObject<T>(content, GetSerializerSettingFromType(serializerSettingType));
            }
            catch (Exception ex)
            {
                throw new FormatException("Error deserializing Datavalid response: " + content, ex);
            }
        }

        /// <summary>
        /// Returns normally only for 2xx statuses; every other path ends in a throw.
        /// </summary>
        public static async Task CheckResponseAsync(HttpResponseMessage message)
        {
            if (message.IsSuccessStatusCode)
                return;

            // Starts null so finally can tell whether the detailed exception was built.
            SerproException datavalidException = null;
            try
            {
                var content = await message.Content.ReadAsStringAsync();
                datavalidException = new SerproException(message.RequestMessage.Method, message.RequestMessage.RequestUri, message.StatusCode, content);

                // The 422 body is parsed with default Newtonsoft settings, not the snake or camel
                // ones.
                if (message.StatusCode == UnprocessableEntity)
                    datavalidException.Violation = JsonConvert.DeserializeObject<Violation>(content);
            }
            finally
            {
                // Throwing in finally replaces any exception raised above. If reading the body
                // failed, a message-only exception is thrown. If only Violation parsing failed,
                // the built exception is thrown without a Violation.
                throw datavalidException ?? new SerproException(message.RequestMessage.Method, message.RequestMessage.RequestUri, message.StatusCode);
            }
        }

        /// <summary>
        /// Returns the literal "(null)" instead of null, so log and signature text is never null.
        /// </summary>
        public static async Task<string> GetRawContentAsync(HttpContent content)
        {
            if (content != null)
                return await content.ReadAsStringAsync();
            return "(null)";
        }
    }
}
