/*
 * Gives derived HTTP clients shared steps for sending requests and turning responses into results.
 * A request delegate is awaited and its body read as text. A failing status becomes an exception,
 * preferring the server's own message, while success yields the raw body or a Json.NET
 * deserialized object. RequestWithAttempts adds retries and logging, and the static helpers build
 * UTF-8 JSON bodies and lowercase hex.
 */
using Melsano.WebPki.CommonApi;
using Melsano.Xam.XLogger;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.WebPkiApp.Base.Clients
{
    public abstract class BaseClient
    {
        protected async Task HandleResponse(Func<Task<HttpResponseMessage>> func)
        {
            var httpResponse = await func();
            await HandleResponse(httpResponse);
        }

        protected async Task<T> HandleResponse<T>(Func<Task<HttpResponseMessage>> func)
        {
            var httpResponse = await func();
            return await HandleResponse<T>(httpResponse);
        }

        /// <summary>
        /// Uses Json.NET default settings, unlike the error path, which passes
        /// CommonUtil.JsonSerializerSettings.
        /// </summary>
        protected async Task<T> HandleResponse<T>(HttpResponseMessage httpResponse)
        {
            return JsonConvert.DeserializeObject<T>(await HandleResponse(httpResponse));
        }

        /// <summary>
        /// The body is read before the status check so that an error body can be parsed. An empty
        /// body deserializes to null and falls through to the generic exception carrying the status
        /// code.
        /// </summary>
        protected async Task<string> HandleResponse(HttpResponseMessage httpResponse)
        {
            var responseBodyJson = await httpResponse.Content.ReadAsStringAsync();
            if (!httpResponse.IsSuccessStatusCode)
            {
                var errorModel = JsonConvert.DeserializeObject<GenericErrorModel>(responseBodyJson, CommonUtil.JsonSerializerSettings);
                if (!string.IsNullOrEmpty(errorModel?.Message))
                {
                    throw new WebPkiException(errorModel.Message);
                }

                throw new Exception("Server returned HTTP error " + httpResponse.StatusCode.ToString());
            }

            return responseBodyJson;
        }

        protected static StringContent BuildContent(object content)
        {
            return new StringContent(content.ToJson(), Encoding.UTF8, "application/json");
        }

        protected static string ToHex(byte[] data)
        {
            // For bytes 0xAB, 0x01, BitConverter gives "AB-01", and lowering it and dropping the
            // dashes yields "ab01".
            return BitConverter.ToString(data).ToLower().Replace("-", string.Empty);
        }

        /// <summary>
        /// An exception is logged and retried until the last attempt, where it is rethrown. A
        /// non-success status is retried too, and once attempts run out that last response is
        /// returned. With attemptsNumber below 1 the loop never runs and null comes back.
        /// </summary>
        protected async Task<HttpResponseMessage> RequestWithAttempts(Func<Task<HttpResponseMessage>> func, int attemptsNumber = 3, int delayMsBetweenAttempts = 1500)
        {
            var requestAttempt = 1;
            var response = default(HttpResponseMessage);

            while (requestAttempt <= attemptsNumber)
            {
                try
                {
                    Logger.Trace($"Sending request with attempt: {requestAttempt}");
                    response = await func();

                    if (response.IsSuccessStatusCode == true)
                    {
                        Logger.Trace("Sending request success!");
                        return response;
                    }
                    else
                    {
                        Logger.Debug($"Sending request failed ({response.StatusCode}): {response.ReasonPhrase}");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Error sending request - attempt number {requestAttempt}");
                    if (requestAttempt >= attemptsNumber)
                        throw;
                }

                await Task.Delay(TimeSpan.FromMilliseconds(delayMsBetweenAttempts));
                requestAttempt++;
            }

            return response;
        }
    }
}
