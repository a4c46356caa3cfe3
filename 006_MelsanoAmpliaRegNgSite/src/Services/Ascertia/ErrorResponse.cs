/*
 * Models the error body RAS sends as JSON. The error field is a string, and TryGetErrorCode
 * succeeds only when it parses as an int, otherwise reporting 0.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia
{
    #region Exceptions

    public class ErrorResponse
    {
        [JsonProperty("error")]
        public string? Error { get; set; }

        [JsonProperty("error_description")]
        public string? ErrorDescription { get; set; }

        public bool TryGetErrorCode(out int errorCode)
        {
            if (Error != null && int.TryParse(Error, out errorCode))
            {
                return true;
            }

            errorCode = default;
            return false;
        }
    }

	#endregion Exceptions
}
