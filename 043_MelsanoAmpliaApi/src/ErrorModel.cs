/*
 * Fixes the shared generic error model to this API's ErrorCodes enumeration.
 */
using Melsano.Spa.Api;
namespace Melsano.Amplia.Api
{
    public class ErrorModel : ErrorModel<ErrorCodes>
    {
    }
}
