/*
 * Engine error model, typed to carry this API's ErrorCodes values.
 */
using Melsano.Spa.Api;

namespace Melsano.Audit.Api
{
    public class ErrorModel : ErrorModel<ErrorCodes>
    {
    }
}
