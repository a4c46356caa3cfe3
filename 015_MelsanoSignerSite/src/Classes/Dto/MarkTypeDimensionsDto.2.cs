/*
 * Pairs a PDF mark type with page dimensions and gives the pair value equality, so two instances
 * with the same type and dimensions count as one key.
 */
using Melsano.Pki.Pdf;
using System.Text.Json.Serialization;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class MarkTypeDimensionsDto(PdfMarkType type, PageDimensions dimensions)
    {
        /// <summary>
        /// Serialized by System.Text.Json as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PdfMarkType Type { get; set; } = type;
        public PageDimensions Dimensions { get; set; } = dimensions;

        public override bool Equals(object? obj)
        {
            return obj is MarkTypeDimensionsDto a && a == this;
        }

        public override int GetHashCode()
        {
            return Dimensions.GetHashCode() + Type.GetHashCode();
        }

        public static bool operator ==(MarkTypeDimensionsDto? a, MarkTypeDimensionsDto? b)
        {
            // Two nulls are equal and a single null is unequal; Equals relies on this after its
            // type check.
            if (a is null && b is null)
            {
                return true;
            }

            if (a is null || b is null)
            {
                return false;
            }

            return a.Dimensions == b.Dimensions && a.Type == b.Type;
        }

        public static bool operator !=(MarkTypeDimensionsDto a, MarkTypeDimensionsDto b)
        {
            return !(a == b);
        }
    }
}
