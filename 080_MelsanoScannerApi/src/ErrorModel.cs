/*
 * Binds the shared error model to this API's ErrorCodes enum and adds no members.
 */
namespace Melsano.Scanner.Api;

public class ErrorModel : Spa.Api.ErrorModel<ErrorCodes>
{
}
