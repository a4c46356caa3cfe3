using Newtonsoft.Json;

namespace Melsano.Spa.Engine.Classes;

public static class HttpResponseExtensions
{
    /// <summary>
    /// Ends the response with the status code and a JSON body carrying the message, for errors raised by middleware.
    /// </summary>
    public static async Task WriteMiddlewareErrorAsync(this HttpResponse response, int statusCode, string message)
    {
        response.StatusCode = statusCode;
        response.ContentType = "application/json";
        await response.WriteAsync(JsonConvert.SerializeObject(new { Message = message }));
    }
}
