namespace Melsano.Signer.Site.Business;

public class SignatureSheetService
{
    /// <summary>
    /// The page on which the signature sheet's footnote is stamped: the sheet's last page, or null
    /// when the document has no sheet.
    /// </summary>
    public static int? FootnotePage(int? sheetFirstPage, int? sheetPageCount)
        => sheetFirstPage is int first && sheetPageCount is int count && count > 0 ? first + count - 1 : null;
}
