/*
 * Create request for a holder type that adds nothing to HolderTypeBaseRequest's fields or
 * validation.
 */
namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeCreateRequest : HolderTypeBaseRequest
    {
    }
}
