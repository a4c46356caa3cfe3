/*
 * Two validation mark types, bottom (0) and right (1), for PDFs.
 */
namespace Melsano.Signer.Site.Classes.Dto
{
    public enum PdfMarkType
    {
        BottomValidationMark,
        RightValidationMark
    }
}
