/*
 * Create request that uses the base holder-type fields unchanged.
 */
namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeCreateRequest : HolderTypeBaseRequest
    {
    }
}
