/*
 * Closes the generic ErrorModel over this API's ErrorCodes enum, adding no members.
 */
using Melsano.Spa.Api;

namespace Melsano.Psc.Api
{
    public class ErrorModel : ErrorModel<ErrorCodes>
    {
    }
}
