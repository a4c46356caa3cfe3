/*
 * Update request carrying only a name, with no required or length attribute.
 */
namespace Melsano.Amplia.Api.Keys
{
    public class UpdateKeyRequest
    {
        public string Name { get; set; }
    }
}
