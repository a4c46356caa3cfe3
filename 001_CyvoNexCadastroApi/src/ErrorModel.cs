/*
 * Binds the engine error model to this API's ErrorCodes and adds no members.
 */
namespace CyvoNex.Cadastro.Api
{
    public class ErrorModel : Melsano.Spa.Api.ErrorModel<ErrorCodes>
    {
    }
}
