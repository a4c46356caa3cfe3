/*
 * Pairs a PDF mark type with page dimensions and gives the pair value equality, so it can serve as
 * a dictionary or set key.
 */
using Melsano.Pki.Pdf;

namespace Melsano.Signer.Site.Classes.Dto;

public class MarkTypeDimensionsDto
{
    public PdfMarkType Type { get; set; }
    public PageDimensions Dimensions { get; set; }

    public MarkTypeDimensionsDto(PdfMarkType type, PageDimensions dimensions)
    {
        Type = type;
        Dimensions = dimensions;
    }

    public override bool Equals(object obj)
    {
        // Delegates to the == operator, which relies on whatever equality PageDimensions defines
        // for its own ==.
        return obj is MarkTypeDimensionsDto markTypeDimension && this == markTypeDimension;
    }

    public override int GetHashCode()
    {
        // Adding the two hashes keeps equal pairs hashing alike, as long as PageDimensions hashes
        // consistently with its ==.
        return Dimensions.GetHashCode() + Type.GetHashCode();
    }

    public static bool operator ==(MarkTypeDimensionsDto a, MarkTypeDimensionsDto b)
    {
        if (a is null && b is null) return true;
        if (a is null || b is null) return false;

        return a.Dimensions == b.Dimensions && a.Type == b.Type;
    }

    public static bool operator !=(MarkTypeDimensionsDto a, MarkTypeDimensionsDto b)
    {
        return !(a == b);
    }
}
