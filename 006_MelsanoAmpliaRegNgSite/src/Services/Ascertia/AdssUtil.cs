/*
 * Decides whether a raw RAS reply is an error. It first tries to read the body as an ErrorResponse
 * and throws RasClientException when that body carries a non-zero numeric code or a description,
 * even under a 2xx status. Otherwise the HTTP status decides: a success status only logs a failed
 * parse at debug level, and a failure status logs a warning and throws a generic Exception. Logged
 * bodies are redacted unless sensitive-data logging is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;


namespace Melsano.AmpliaRegNg.Site.Services.Ascertia;

public static class AdssUtil
{
    public static void CheckResponse(HttpResponseMessage response, string rawResponse, ILogger logger, bool enableSensitiveDataLogging)
    {
        ErrorResponse parsedResponse = null;
        Exception parsedResponseException = null;
        try { parsedResponse = JsonConvert.DeserializeObject<ErrorResponse>(rawResponse); }
        catch (Exception e) { parsedResponseException = e; }

        if (parsedResponse != null)
        {
            var hasErrorCode = parsedResponse.TryGetErrorCode(out int errorCodeInt);
            // A body such as {"error":"0"} with no description passes, and so does a non-numeric
            // error with an empty description.
            if ((hasErrorCode && errorCodeInt != 0) || !string.IsNullOrEmpty(parsedResponse.ErrorDescription))
            {
                throw new RasClientException(parsedResponse);
            }
        }

        if (response.IsSuccessStatusCode)
        {
            if (parsedResponseException != null)
            {
                logger.LogDebug(parsedResponseException, "Failed to deserialize RAS server {StatusCode} response as ErrorResponse (this is not necessarily a problem):\n{RawResponse}", response.StatusCode, getSensitiveData(rawResponse, enableSensitiveDataLogging));
            }
        }
        else
        {
            if (parsedResponseException != null)
            {
                logger.LogWarning(parsedResponseException, "Failed to deserialize RAS server {StatusCode} response as ErrorResponse:\n{RawResponse}", response.StatusCode, getSensitiveData(rawResponse, enableSensitiveDataLogging));
            }
            throw new Exception($"The RAS server responded with an HTTP status code that does not indicate success: {(int)response.StatusCode} ({response.StatusCode}) -- raw response: {getSensitiveData(rawResponse, enableSensitiveDataLogging)}");
        }
    }


    private static string getSensitiveData(string data, bool enableSensitiveDataLogging)
    {
        if (!enableSensitiveDataLogging) 
        {
            return "[REDACTED]";
        }

        return data;
    }

    /// <summary>
    /// Writes each pair as "key:value" followed by a newline; an empty list gives an empty string.
    /// </summary>
    public static string ToLogString(this List<KeyValuePair<string, string>> keyValueList)
	{
		return keyValueList.Aggregate("", (acc, kv) => $"{acc}{kv.Key}:{kv.Value}\n");
	}
}
