/*
 * Closes the shared generic error model over ErrorCodes and adds nothing.
 */
using Melsano.Spa.Api;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Api
{
    public class ErrorModel : ErrorModel<ErrorCodes>
    {
    }
}
