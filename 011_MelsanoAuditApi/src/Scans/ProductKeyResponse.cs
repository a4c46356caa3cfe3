/*
 * Carries a product key string back to the caller.
 */
namespace Melsano.Audit.Api.Scans
{
    public class ProductKeyResponse
    {
        public string? Key { get; set; }
    }
}
