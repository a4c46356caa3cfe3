using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Pki.Exceptions;
using Melsano.Pki.Pades;
using Melsano.Pki.Pades.Valdeza;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Writes marks (text and images) on the pages of a PDF.
    /// </summary>
    public partial class PdfMarker
    {
        private readonly List<PdfMark> marks = new List<PdfMark>();
        private readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        /// <summary>
        /// Whether marking a signed PDF is refused (with <see cref="SignedPdfToMarkException"/>),
        /// since the marks invalidate its signatures. On by default.
        /// </summary>
        public bool ThrowIfSignedPdf { get; set; } = true;

        /// <summary>
        /// When a signed PDF is marked: keeps the signatures' visible representations as page
        /// content (otherwise the signature fields are removed with them).
        /// </summary>
        public bool PreserveSignaturesVisualRepresentation { get; set; }

        /// <summary>
        /// Size and orientation of the pages the marks add (<see cref="PdfMarkPageOptions.NewPage"/>);
        /// without it (or with a custom size) a new page is as large as the last page.
        /// </summary>
        public PdfPageTemplate NewPagesTemplate { get; set; }

        public void AddMark(PdfMark mark)
        {
            marks.Add(mark);
        }

        /// <summary>
        /// An entry written in the Info dictionary of the marked PDF.
        /// </summary>
        public void AddMetadata(string key, string value)
        {
            metadata[key] = value;
        }

        public PdfContext CreateContext(Stream pdf)
        {
            return PdfContext.Create(pdf);
        }

        public void WriteMarks(Stream input, Stream output)
        {
            using (var context = CreateContext(input))
            {
                WriteMarks(context, output);
            }
        }

        /// <summary>
        /// Writes the marks on the PDF and returns the result, rewound.
        /// </summary>
        public MemoryStream WriteMarksToStream(Stream input)
        {
            var output = new MemoryStream();
            WriteMarks(input, output);
            output.Position = 0;
            return output;
        }

        /// <summary>
        /// Writes the marks on the PDF of the context to the output, which is left open.
        /// </summary>
        public void WriteMarks(Context context, Stream output)
        {
            var reader = context.Reader;
            var signatureNames = reader.AcroFields.GetSignatureNames();
            if (signatureNames.Count > 0 && ThrowIfSignedPdf)
            {
                throw new SignedPdfToMarkException("The PDF is signed: marking it would invalidate its signatures");
            }

            var stamper = new PdfStamper(reader, output);
            stamper.Writer.CloseStream = false;
            foreach (var name in signatureNames)
            {
                if (PreserveSignaturesVisualRepresentation)
                {
                    stamper.FormFlattening = true;
                    stamper.PartialFormFlattening(name);
                }
                else
                {
                    stamper.AcroFields.RemoveField(name);
                }
            }
            if (metadata.Count > 0)
            {
                var info = reader.Info ?? new System.util.NullValueDictionary<string, string>();
                foreach (var entry in metadata)
                {
                    info[entry.Key] = entry.Value;
                }
                stamper.MoreInfo = info;
            }

            foreach (var mark in marks)
            {
                foreach (var page in getPages(mark, stamper, NewPagesTemplate))
                {
                    writeMark(mark, stamper.GetOverContent(page), reader.GetPageSizeWithRotation(page));
                }
            }
            stamper.Close();
        }

        private static IEnumerable<int> getPages(PdfMark mark, PdfStamper stamper, PdfPageTemplate newPagesTemplate)
        {
            var count = stamper.Reader.NumberOfPages;
            switch (mark.PageOption)
            {
                case PdfMarkPageOptions.AllPages:
                    return Enumerable.Range(1, count);
                case PdfMarkPageOptions.NewPage:
                    stamper.InsertPage(count + 1, newPagesTemplate?.GetPageSize() ?? stamper.Reader.GetPageSizeWithRotation(count));
                    return new[] { count + 1 };
                default:
                    return new[] { singlePage(mark, count) };
            }
        }

        private static int singlePage(PdfMark mark, int count)
        {
            // 0 is the last page, as for the page number of a visual representation
            var page = mark.PageOption == PdfMarkPageOptions.SinglePageFromEnd ? count - mark.PageOptionNumber : mark.PageOptionNumber;
            if (page < 1 || page > count)
            {
                throw new InvalidParameterException($"The mark's page ({mark.PageOption} {mark.PageOptionNumber}) is not in the document, which has {count} pages");
            }
            return page;
        }

        /// <summary>
        /// Lays the text out where the mark would write it (in the mark's container, on the page the
        /// mark goes to: a new page as <see cref="NewPagesTemplate"/> makes it) without writing it,
        /// and tells how many lines it takes there. The text's own container gives only its width:
        /// its height is left open, for the caller to size by the lines.
        /// </summary>
        public PdfTextArea ComputeRequiredArea(Context context, PdfMark mark, PdfMarkText text)
        {
            var reader = context.Reader;
            var count = reader.NumberOfPages;
            var pageRect = mark.PageOption == PdfMarkPageOptions.NewPage ? NewPagesTemplate?.GetPageSize() ?? reader.GetPageSizeWithRotation(count)
                : reader.GetPageSizeWithRotation(mark.PageOption == PdfMarkPageOptions.AllPages ? 1 : singlePage(mark, count));
            var factor = pointsPerUnit(mark.MeasurementUnits, pageRect, mark.PageOptimization);
            var container = mark.Container == null ? pageRect : relativeRectangle(mark.Container, mark.MeasurementUnits, factor, pageRect);
            var width = container.Width;
            if (text.RelativeContainer != null)
            {
                var r = text.RelativeContainer;
                width = relativeRectangle(new PadesVisualRectangle { Left = r.Left, Right = r.Right, Width = r.Width, Top = 0, Bottom = 0 }, mark.MeasurementUnits, factor, container).Width;
            }

            // As the text is written (a table cell without side padding), with its line spacing.
            var column = new ColumnText(null);
            column.SetSimpleColumn(createPhrase(text), 0, 0, width, 100000, 0, PdfVisualHandler.GetITextSharpHorizontalAlign(text.Align));
            column.SetLeading(0, (float)(text.LineSpacing ?? PkiConfig.DefaultPadesVisualLineSpacing));
            column.Go(true);
            return new PdfTextArea { Lines = column.LinesWritten };
        }

        private static Phrase createPhrase(PdfMarkText text)
        {
            var phrase = new Phrase();
            foreach (var section in text.Texts ?? new List<PdfTextSection>())
            {
                var isLink = section.Style.HasFlag(PdfTextStyle.Link);
                var style = isLink ? (section.Style & ~PdfTextStyle.Link) | PdfTextStyle.Underline : section.Style;
                var font = new Font(Font.HELVETICA, (float)(section.FontSize ?? 12), (int)style, new BaseColor(section.Color));
                var chunk = new Chunk(section.Text ?? string.Empty, font);
                if (isLink && !string.IsNullOrEmpty(section.Text))
                {
                    chunk.SetAnchor(section.Text);
                }
                phrase.Add(chunk);
            }
            return phrase;
        }

        private static void writeMark(PdfMark mark, PdfContentByte canvas, Rectangle pageRect)
        {
            var factor = pointsPerUnit(mark.MeasurementUnits, pageRect, mark.PageOptimization);
            var container = mark.Container == null ? pageRect : relativeRectangle(mark.Container, mark.MeasurementUnits, factor, pageRect);

            if (mark.BackgroundColor.A > 0)
            {
                canvas.SaveState();
                canvas.SetGState(new PdfGState { FillOpacity = mark.BackgroundColor.A / 255f });
                canvas.SetColorFill(new BaseColor(mark.BackgroundColor));
                canvas.Rectangle(container.Left, container.Bottom, container.Width, container.Height);
                canvas.Fill();
                canvas.RestoreState();
            }
            if (mark.BorderWidth > 0 && mark.BorderColor.A > 0)
            {
                canvas.SaveState();
                canvas.SetLineWidth((float)(mark.BorderWidth * factor));
                canvas.SetColorStroke(new BaseColor(mark.BorderColor));
                canvas.Rectangle(container.Left, container.Bottom, container.Width, container.Height);
                canvas.Stroke();
                canvas.RestoreState();
            }

            foreach (var element in mark.Elements ?? new List<PdfMarkElement>())
            {
                var rect = element.RelativeContainer == null ? container : relativeRectangle(element.RelativeContainer, mark.MeasurementUnits, factor, container);
                writeElement(element, canvas, rect);
            }
        }

        /// <summary>
        /// PDF points per unit. Percentages are of the enclosing rectangle (see relativeRectangle),
        /// so only the border width, taken in points, uses this factor for them.
        /// </summary>
        private static double pointsPerUnit(PadesMeasurementUnits units, Rectangle pageRect, PadesPageOptimization pageOptimization)
        {
            switch (units)
            {
                case PadesMeasurementUnits.PdfPoints:
                case PadesMeasurementUnits.Percentage:
                    return 1;
                case PadesMeasurementUnits.Millimeter:
                    return PdfRectangleUtil.ComputePointsPerCmFactor(pageRect, pageOptimization) / 10;
                default:
                    return PdfRectangleUtil.ComputePointsPerCmFactor(pageRect, pageOptimization);
            }
        }

        private static Rectangle relativeRectangle(PadesVisualRectangle rect, PadesMeasurementUnits units, double factor, Rectangle parent)
        {
            if (units == PadesMeasurementUnits.Percentage)
            {
                double? x(double? value) => value * parent.Width / 100;
                double? y(double? value) => value * parent.Height / 100;
                rect = new PadesVisualRectangle { Left = x(rect.Left), Right = x(rect.Right), Width = x(rect.Width), Top = y(rect.Top), Bottom = y(rect.Bottom), Height = y(rect.Height) };
            }
            return PdfRectangleUtil.CreateRelativeRectangle(rect, factor, parent);
        }

        /// <summary>
        /// Draws the element upright in a template as wide and high as the rotated rectangle, then
        /// places the template rotated (counter-clockwise) over the rectangle.
        /// </summary>
        private static void writeElement(PdfMarkElement element, PdfContentByte canvas, Rectangle rect)
        {
            var sideways = element.Rotation == PdfMarkRotation.D90 || element.Rotation == PdfMarkRotation.D270;
            var width = sideways ? rect.Height : rect.Width;
            var height = sideways ? rect.Width : rect.Height;
            var template = canvas.CreateTemplate(width, height);

            if (element is PdfMarkText text)
            {
                var column = new ColumnText(template);
                column.AddElement(PdfVisualHandler.CreateTextTable(createPhrase(text), new Rectangle(width, height), text.Align, text.VerticalAlign,
                    text.LineSpacing ?? PkiConfig.DefaultPadesVisualLineSpacing));
                column.SetSimpleColumn(0, 0, width, height);
                column.Go();
            }
            else if (element is PdfMarkImage image && image.ImageContent != null)
            {
                var picture = Image.GetInstance(image.ImageContent);
                picture.ScaleToFit(width, height);
                template.AddImage(picture, picture.ScaledWidth, 0, 0, picture.ScaledHeight, (width - picture.ScaledWidth) / 2, (height - picture.ScaledHeight) / 2);
            }

            canvas.SaveState();
            if (element.Opacity < 100)
            {
                var opacity = (float)(element.Opacity / 100);
                canvas.SetGState(new PdfGState { FillOpacity = opacity, StrokeOpacity = opacity });
            }
            switch (element.Rotation)
            {
                case PdfMarkRotation.D90:
                    canvas.AddTemplate(template, 0, 1, -1, 0, rect.Right, rect.Bottom);
                    break;
                case PdfMarkRotation.D180:
                    canvas.AddTemplate(template, -1, 0, 0, -1, rect.Right, rect.Top);
                    break;
                case PdfMarkRotation.D270:
                    canvas.AddTemplate(template, 0, -1, 1, 0, rect.Left, rect.Top);
                    break;
                default:
                    canvas.AddTemplate(template, rect.Left, rect.Bottom);
                    break;
            }
            canvas.RestoreState();
        }

        /// <summary>
        /// A PDF opened for reading, on which marks are placed.
        /// </summary>
        public class Context : IDisposable
        {
            internal PdfReader Reader { get; set; }

            /// <summary>
            /// The number of pages in the PDF.
            /// </summary>
            public int PagesCount => Reader.NumberOfPages;

            /// <summary>
            /// Gets the size (as rotated) of a page, 1-based, in the given units.
            /// </summary>
            public PageDimensions GetPageDimensions(int pageNumber, PadesMeasurementUnits measurementUnits)
            {
                var rect = Reader.GetPageSizeWithRotation(pageNumber);
                var percentage = measurementUnits == PadesMeasurementUnits.Percentage;
                var factor = pointsPerUnit(measurementUnits, rect, null);
                return new PageDimensions
                {
                    MeasurementUnits = measurementUnits,
                    Width = percentage ? 100 : rect.Width / factor,
                    Height = percentage ? 100 : rect.Height / factor,
                    Rotation = Reader.GetPageRotation(pageNumber),
                };
            }

            public void Dispose()
            {
                Reader?.Close();
            }
        }
    }
}
