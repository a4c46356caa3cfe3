/*
 * Adds a success check to HTTP responses that can, on request, put the response body into the
 * exception message.
 */
namespace System.Net.Http;

public static class AppHttpResponseMessageExtensions {
    extension(HttpResponseMessage response) {
        public async Task EnsureSuccessStatusCodeAsync(bool readErrorResponse = false) {
            // Without the flag, the standard EnsureSuccessStatusCode behaviour applies unchanged.
            if (!readErrorResponse) {
                response.EnsureSuccessStatusCode();
            } else {
                if (!response.IsSuccessStatusCode) {
                    // if can't read: normal inside this try-catch (will be wrapped as diagnostics for an exception message)
                    string responseStr;
                    // If the body cannot be read, a placeholder replaces it so the status is still
                    // reported; an empty body shows as "<empty>".
                    try {
                        responseStr = await response.Content.ReadAsStringAsync();
                        if (string.IsNullOrEmpty(responseStr)) {
                            responseStr = "<empty>";
                        }
                    } catch {
                        responseStr = "<could not read response>";
                    }
                    // For example, a 404 Not Found with body "x" gives "... 404 (Not Found) --
                    // response: x".
                    throw new HttpRequestException($"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase}) -- response: {responseStr}");
                }
            }
        }
    }
}
