/*
 * Supplies PDFsharp with fonts from two embedded Exo 2.0 faces. ResolveTypeface ignores the family
 * name and italic flag, and picks the Extra Bold face name for bold requests and Medium otherwise.
 * GetFont then returns the embedded bytes for that name.
 */
namespace Melsano.TelreTo.Site.Classes.Pdf
{
    using PdfSharp.Fonts;

    public class Exo2FontResolver : IFontResolver
    {
        byte[] IFontResolver.GetFont(string faceName)
        {
            if (faceName == "Exo 2.0 Extra Bold")
            {
                return Resources.General.Exo2_0_ExtraBold;
            }
            else
            {
                // Any face name other than the exact Extra Bold string falls back to the Medium
                // bytes.
                return Resources.General.Exo2_0_Medium;
            }
        }

        FontResolverInfo IFontResolver.ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (isBold)
            {
                return new FontResolverInfo("Exo 2.0 Extra Bold");
            }
            else
            {
                return new FontResolverInfo("Exo 2.0 Medium");
            }
        }
    }
}
