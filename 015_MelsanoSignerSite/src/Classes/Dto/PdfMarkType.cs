/*
 * Two PDF validation mark kinds, BottomValidationMark 0 and RightValidationMark 1.
 */
namespace Melsano.Signer.Site.Classes.Dto;

public enum PdfMarkType
{
    BottomValidationMark, RightValidationMark
}
