/*
 * Error kinds whose numbers equal the HTTP status codes they are cast from.
 */
namespace Melsano.NFEio.Client
{
    public enum ErrorCodes
    {
        InvalidParameter = 400,
        InvalidApikey = 401,
        ResponseTimeout = 408,
        ProcessingError = 500,
    }
}
