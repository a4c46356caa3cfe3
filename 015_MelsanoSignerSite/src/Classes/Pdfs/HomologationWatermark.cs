/*
 * Stamps a semi-transparent gray title, with an optional smaller subtitle, diagonally across PDF
 * pages using an iTextSharp PdfStamper, and writes the result to the output stream. Write checks
 * the start page, builds one graphics state that every page shares, and asks drawOn to draw on
 * each page's over-content layer. drawOn sizes the text from each page's own dimensions, so mixed
 * page sizes each get a fitting mark. HasSignatures reports whether the form holds any signature
 * fields.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Classes.Pdfs;

public static class HomologationWatermark {
    /// <summary>
    /// Built once and reused for every page and every call: Helvetica Bold with WinAnsi encoding,
    /// not embedded.
    /// </summary>
    private static readonly BaseFont font =
        BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.WINANSI, false);

    private const float GrayLevel = 0.50f;
    private const float Opacity = 0.25f;

    private const float TitleDiagonalShare = 0.60f;
    private const float TitleShortSideShare = 0.30f;
    private const float SubtitleScale = 0.30f;

    /// <summary>
    /// Writes <paramref name="reader"/> to <paramref name="output"/> with a diagonal
    /// <paramref name="title"/>/<paramref name="subtitle"/> watermark stamped over pages
    /// <paramref name="firstPage"/>..end (1-based). Pages before <paramref name="firstPage"/>
    /// are left untouched. Returns false when <paramref name="firstPage"/> is beyond the
    /// last page — no output is written, the caller must not use the stream.
    /// </summary>
    public static bool Write(PdfReader reader, Stream output, string title, string subtitle,
        int firstPage = 1 /* one based */) {
        if (firstPage > reader.NumberOfPages)
            return false;

        var stamper = new PdfStamper(reader, output);
        var state = new PdfGState { FillOpacity = Opacity };

        // Math.Max turns a firstPage of 0 or below into 1, so in that case every page is stamped.
        for (int pageNumber = Math.Max(firstPage, 1); pageNumber <= reader.NumberOfPages; pageNumber++)
            drawOn(stamper.GetOverContent(pageNumber),
                reader.GetPageSizeWithRotation(pageNumber), state, title, subtitle);

        // Closing the stamper is what writes the stamped document to output.
        stamper.Close();
        return true;
    }

    public static bool HasSignatures(PdfReader reader) {
        return reader.AcroFields.GetSignatureNames().Count > 0;
    }

    private static void drawOn(PdfContentByte content, Rectangle page, PdfGState state,
        string title, string subtitle) {
        // Angle of the diagonal from the bottom-left corner to the top-right corner. For example,
        // an A4 page of 595×842 gives about 54.8°.
        double pageAngle = Math.Atan2(page.Height, page.Width);
        double pageDiagonal = Math.Sqrt(page.Width * page.Width + page.Height * page.Height);
        // GetWidthPoint(title, 1) is the title's width at size 1, so the first term is the size at
        // which the title spans 60% of the diagonal. For A4 (diagonal about 1031) with a width of
        // 5, that is about 124, below the cap of 595×0.3=178.5. An empty title divides by zero,
        // giving infinity, so the cap applies.
        float titleSize = (float)Math.Min(
            pageDiagonal * TitleDiagonalShare / font.GetWidthPoint(title, 1),
            Math.Min(page.Width, page.Height) * TitleShortSideShare);
        float subtitleSize = titleSize * SubtitleScale;

        float cos = (float)Math.Cos(pageAngle);
        float sin = (float)Math.Sin(pageAngle);

        // Save/RestoreState keeps the opacity and rotation from affecting later content on the
        // page.
        content.SaveState();
        content.SetGState(state);
        // Rotates by the diagonal angle and moves the origin to the page centre, so text drawn at
        // x=0 is centred along the diagonal.
        content.ConcatCtm(cos, sin, -sin, cos, page.Left + page.Width / 2, page.Bottom + page.Height / 2);
        content.BeginText();
        content.SetGrayFill(GrayLevel);
        content.SetFontAndSize(font, titleSize);
        content.ShowTextAligned(Element.ALIGN_CENTER, title, 0, -titleSize * SubtitleScale, 0);
        if (!string.IsNullOrEmpty(subtitle)) {
            content.SetFontAndSize(font, subtitleSize);
            content.ShowTextAligned(Element.ALIGN_CENTER, subtitle,
                0, -titleSize * SubtitleScale - subtitleSize * 1.8f, 0);
        }
        content.EndText();
        content.RestoreState();
    }
}
