/*
 * Integer page number and X/Y position, held as a value type.
 */
namespace Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs
{
    public struct TelrivikStampOptions
    {
        public int Page { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
