/*
 * Draws a visible signature appearance into layer 2 of a PdfStamper's signature appearance. Apply
 * first fixes the signature rectangle in one of three ways: it reuses an existing blank field by
 * name, takes a manual rectangle relative to the page, or auto-places the rectangle next to the
 * last visual representation already on the target page. It then paints the background, the image
 * and the text, in that order. Page size, target page number and existing visual representations
 * are cached in fields on first use, and resolving the page number can insert a new page into the
 * stamper. setSignatureRectangle must run before any drawing because every draw step reads
 * signatureRectangle and pointsPerCmFactor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Melsano.Pki.Pades.Valdeza;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Color = System.Drawing.Color;
using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;

namespace Melsano.Pki.Pades.Valdeza
{
    /// <summary>
    /// Adição de visual ao documento PDF.
    /// Useful when we don't have PdfSigner object.
    /// </summary>
    internal class PdfVisualHandler
    {
        /// <summary>
        /// Name the signature (signature dictionary) that will be filled in the signing operation
        /// </summary>
        private string _fulfillBlankSignatureName;
        /// <summary>
        /// iTextSharp's PdfStamper
        /// </summary>
        private PdfStamper stamper;
        /// <summary>
        /// PAdES Visual Representation to be added on the PDF when signing
        /// </summary>
        private readonly PadesVisualRepresentation2 visualRepresentation;
        /// <summary>
        /// Signer's name
        /// </summary>
        private readonly string signerName;
        /// <summary>
        /// iTextSharp's signature appearance
        /// </summary>
        private readonly PdfSignatureAppearance signature;
        /// <summary>
        /// Signature rectangle - if no visual representation is being added, this value is <c>null</c>
        /// </summary>
        private Rectangle signatureRectangle;
        /// <summary>
        /// Signing time
        /// </summary>
        private DateTimeOffset? signingTime;
        /// <summary>
        /// Indicates if the PDF needs embedded fonts
        /// </summary>
        private readonly bool embedFonts;
        /// <summary>
        /// References to the visual representations that are already present on the PDF
        /// </summary>
        private List<VisualRepresentationItem> pdfObjectQuality;
        /// <summary>
        /// Tamanho da página do documento pdf
        /// </summary>
        private Rectangle pdfMediaBox;
        /// <summary>
        /// Número da página do documento pdf
        /// </summary>
        private int? pdfReaderPageNumber;
        /// <summary>
        /// Fator de conversão de centímetros para pontos
        /// </summary>
        private double pointsPerCmFactor = 1;

        /// <summary>
        /// Creates a new instance of PdfVisualHandler.
        /// </summary>
        /// 'stamper' MUST be created with appendMode == true
        /// <param name="stamper">A PdfStamper instance</param>
        /// <param name="signerName">Signer's name to be shown on the visual representation</param>
        /// <param name="visualRepresentation">PAdES Visual Representation to be added when signing</param>
        /// <param name="signingTime">Signing time (<c>null</c> to use the current time)</param>
        /// <param name="embedFonts">Allow the use of embedded fonts</param>
        public PdfVisualHandler(PdfStamper stamper, string signerName, PadesVisualRepresentation2 visualRepresentation, 
            DateTimeOffset? signingTime, bool embedFonts)
        {
            // The appearance object is taken from the stamper once, here, and every later drawing
            // and SetVisibleSignature call targets this same instance.
            this.stamper = stamper;
            this.signature = stamper.SignatureAppearance;
            this.signerName = signerName;
            // A null representation is replaced by a default instance, so later code reads
            // visualRepresentation members without checking it for null.
            this.visualRepresentation = visualRepresentation ?? new PadesVisualRepresentation2();
            this.signingTime = signingTime;
            this.embedFonts = embedFonts;
        }

        /// <summary>
        /// Name the signature (signature dictionary) that will be filled in the signing operation
        /// </summary>
        public string FulfillBlankSignatureName
        {
            get => _fulfillBlankSignatureName;
            set => _fulfillBlankSignatureName = value;
        }
        
        /// <summary>
        /// Retorna uma lista com as representações visuais
        /// </summary>
        private List<VisualRepresentationItem> getVisualRepresentations()
        {
            // Cached on the first call. Later calls return the same list even if the stamper's
            // pages change afterwards.
            return pdfObjectQuality ?? (pdfObjectQuality = PdfObjectsEncoder.GetVisualRepresentations(stamper.Reader));
        }

        /// <summary>
        /// Retorna o tamanho da página do pdf informado
        /// </summary>
        private Rectangle getPageSize()
        {
            // Depends on getPageNumber, so the first request for the page size can also resolve
            // the page number and insert a page.
            return pdfMediaBox ?? (pdfMediaBox = PdfObjectsEncoder.GetPageSize(stamper.Reader, getPageNumber()));
        }

        /// <summary>
        /// Retorna o número da página do pdf informado
        /// </summary>
        private int getPageNumber()
        {
            // The nullable field acts as a one-time cache. Because of this, any page insertion in
            // getPdfPageNumber happens at most once per instance.
            return pdfReaderPageNumber ?? (int)(pdfReaderPageNumber = getPdfPageNumber());
        }

        /// <summary>
        /// Creates an embedded Roboto font
        /// (used, for instance, when iTextSharp's font is not available).
        /// </summary>
        /// <returns>An iTextSharp Font instance</returns>
        public static Font CreateEmbeddedFont()
        {
            // Builds the font from the bundled TrueType bytes with Identity-H encoding and
            // embedding enabled, so the glyphs are stored in the PDF instead of relying on a
            // standard font.
            return new Font(BaseFont.CreateFont("Roboto-Regular.ttf", "Identity-H", true, true,
                Resources.Roboto_Regular_ttf, null));
        }

        /// <summary>
        /// Add the visual representation to the PDF.
        /// </summary>
        public void Apply()
        {
            // Must come first. It sets pointsPerCmFactor and signatureRectangle, which the three
            // draw steps below read.
            setSignatureRectangle();

            // Null means auto-positioning found no room. The field has already been registered as
            // a zero-size invisible signature, so nothing is drawn and Acro6Layers stays
            // unchanged.
            if (signatureRectangle == null)
                return;

            // Layer 2 is drawn in its own coordinate space, with (0,0) at the rectangle's
            // lower-left corner. This is why the draw methods use only Width and Height.
            var signLayer = signature.GetLayer(2);

            // The background is painted first so that the image and text land on top of it.
            drawBackground(signLayer, visualRepresentation.BackgroundColor);
            setImage(signLayer);
            setText(signLayer);

            // Switches iTextSharp to the Acrobat 6 layer scheme, so only the layers drawn here
            // make up the appearance.
            signature.Acro6Layers = true;
        }

        /// <summary>
        /// Define o retangulo da assinatura de acordo com os controles informados
        /// </summary>
        private void setSignatureRectangle()
        {
            // The factor is only computed for centimeters. Otherwise it stays 1 and all sizes are
            // read as points. It must be set before computeSignatureRectangle and setText use it.
            if (visualRepresentation.Position?.MeasurementUnits == PadesMeasurementUnits.Centimeters)
            {
                pointsPerCmFactor = PdfRectangleUtil.ComputePointsPerCmFactor(getPageSize(),
                    visualRepresentation.Position.PageOptimization);
            }

            // if we need to fulfill a previous added blank signature
            if (FulfillBlankSignatureName != null)
            {
                // Filling an existing blank field: the rectangle comes from that field's PageRect
                // and no manual or auto computation runs.
                signature.SetVisibleSignature(FulfillBlankSignatureName);
                signatureRectangle = signature.PageRect;
                return;
            }

            // Can be null when auto-positioning has no free slot left in the container.
            signatureRectangle = computeSignatureRectangle();

            if (signatureRectangle != null)
            {
                // signerName is passed as the field name argument of SetVisibleSignature.
                signature.SetVisibleSignature(signatureRectangle, getPageNumber(), signerName);
                return;
            }

            // A zero-size rectangle on page 1 still creates a signature field, but an invisible
            // one. signatureRectangle stays null, so Apply stops before drawing.
            signature.SetVisibleSignature(new Rectangle(0, 0, 0, 0), 1, signerName);
        }

        /// <summary>
        /// Adiciona texto de exibição na assinatura
        /// </summary>
        private void setText(PdfTemplate modifyOutputStream)
        {
            // With no text settings, only the background and image are drawn.
            if (visualRepresentation.Text == null)
                return;

            Rectangle container = null;

            if (visualRepresentation.Text.Container != null)
            {
                try
                {
                    // The text container is sized relative to the signature rectangle, not the
                    // page, so its coordinates are within the layer.
                    container = PdfRectangleUtil.CreateRelativeRectangle(visualRepresentation.Text.Container,
                        pointsPerCmFactor, signatureRectangle.Width, signatureRectangle.Height);
                }
                catch (InvalidParameterException ex)
                {
                    throw new InvalidVisualRepresentationException("Visual Representation contains an invalid relative rectangle", ex);
                }
            }

            var font = new Font();

            if (embedFonts)
            {
                font = CreateEmbeddedFont();
                // Embedding the font also calls EnforceIccProfile on the stamper with true.
                PdfObjectsEncoder.EnforceIccProfile(stamper, true);
            }

            // A null FontSize defaults to 12 points. This value only acts as the upper bound for
            // FitText below.
            font.Size = (float)(visualRepresentation.Text.FontSize ?? 12);

            // Black is skipped and leaves the Font's default color unchanged.
            if (visualRepresentation.Text.FontColor != Color.Black)
            {
                font.Color = new iTextSharp.text.BaseColor(visualRepresentation.Text.FontColor);
            }

            var text = visualRepresentation.Text.GetFormattedText(signingTime);
            var rect = signatureRectangle;

            // Without a configured container, the text area is the whole layer, from (0,0) to the
            // rectangle's width and height.
            container = container ?? new Rectangle(0, 0, rect.Width, rect.Height);

            var textRect = new Rectangle(container.Width, container.Height);
            // FitText returns a font size no larger than the configured one at which the text fits
            // inside textRect. For example, a long text in a small box may shrink from 12 to 7.
            font.Size = PdfSignatureAppearance.FitText(font, text, textRect, font.Size, 0);

            // Passed to CreateTextTable as the leading multiplier, so the line height is spacing
            // times the font size.
            var spacing = (float) (visualRepresentation.Text.LineSpacing ?? PkiConfig.DefaultPadesVisualLineSpacing);
            var cbt = new ColumnText(modifyOutputStream);
            var table = CreateTextTable(new Phrase(text, font),
                container,
                GetHorizontalAlign(visualRepresentation.Text.HorizontalAlign),
                visualRepresentation.Text.VerticalAlign, spacing);
            cbt.AddElement(table);
            // The column bounds match the container, so the table is laid out only inside that
            // area.
            cbt.SetSimpleColumn(container.Left, container.Bottom, container.Right, container.Top);
            cbt.Go();
        }

        /// <summary>
        /// Retorna numero da página do pdf
        /// </summary>
        private int getPdfPageNumber()
        {
            // Mapping of PageNumber: 1..N selects that page. 0 selects the last page, after
            // appending one if the document has no visual representations. A negative value gives
            // NumberOfPages + 1 + PageNumber, so on a 3-page document -1 gives 3 and -2 gives 2.
            var totalPages = stamper.Reader.NumberOfPages;

            // if the relative page number goes below the available pages
            if (visualRepresentation.Position.PageNumber > totalPages ||
                totalPages - visualRepresentation.Position.PageNumber < 0)
            {
                // For example, PageNumber 5 on a 3-page document throws here.
                throw new ArgumentException($"PageNumber = {visualRepresentation.Position.PageNumber}. There are {totalPages} pages on this document");
            }

            // page numbers from 1 to N
            if (visualRepresentation.Position.PageNumber > 0)
                return visualRepresentation.Position.PageNumber;

            // last existing page
            if (visualRepresentation.Position.PageNumber == 0)
            {
                // create a page if there is no signature
                if (getVisualRepresentations().Count == 0)
                {
                    // The new page copies the size of the current last page. If signatures already
                    // exist, the last page is reused instead, so repeated signatures stack on the
                    // same page.
                    stamper.InsertPage(stamper.Reader.NumberOfPages + 1,
                        stamper.Reader.GetPageSize(stamper.Reader.NumberOfPages));
                }

                // Read after the possible insertion, so this is the last page number as the reader
                // reports it at this point.
                return stamper.Reader.NumberOfPages;
            }

            // a new page (the last page + PageNumber)
            return stamper.Reader.NumberOfPages + 1 + visualRepresentation.Position.PageNumber;
        }

        /// <summary>
        /// Define posição quando se utiliza auto positioning
        /// </summary>
        private Rectangle setAutoPosition(PadesVisualAutoPositioning autoPositioning, double pointsPerCmFactor)
        {
            // Subtracted from the slot size and from the gap, so each slot is slightly smaller
            // than configured. This keeps the fit comparisons in getNextPosition from failing by a
            // rounding margin.
            double tolerance = 0.01;
            Rectangle container;

            try
            {
                // The auto-positioning container is relative to the full page size, in points.
                container = PdfRectangleUtil.CreateRelativeRectangle(autoPositioning.Container,
                    pointsPerCmFactor, getPageSize());
            }
            catch (InvalidParameterException ex)
            {
                throw new InvalidVisualRepresentationException("Visual Representation contains an invalid relative rectangle", ex);
            }

            // Converts the configured slot size to points. For example, 5 cm × 2 cm with a factor
            // of 28.35 becomes about 141.74 × 56.69 after the tolerance.
            var width = autoPositioning.SignatureRectangleSize.Width * pointsPerCmFactor - tolerance;
            var height = autoPositioning.SignatureRectangleSize.Height * pointsPerCmFactor - tolerance;
            // Row spacing becomes the vertical step between rows. It is passed to getNextPosition
            // as spacingHorizontal.
            var spacingHorizontal = autoPositioning.RowSpacing * pointsPerCmFactor;

            // The previous rectangle is the one with the highest SignatureIndex on the target
            // page. Null means this is the first signature there, so getNextPosition uses the
            // first slot.
            var rectPrevious =
                getVisualRepresentations().FindAll(r => r.PageNumber == getPageNumber())?
                    .OrderBy(r => r.SignatureIndex).LastOrDefault()?.Rectangle;

            // resolution is how many slots fit across one row, and the leftover width is shared
            // evenly between them. For example, container width 500 and slot width 149.99 give 3
            // slots and a gap of (500 − 449.97)/2 = 25.015, minus 0.01 = 25.005.
            var resolution = (int)(container.Width / width);
            var spacingVertical = (container.Width - (resolution * width)) / (resolution - 1);
            spacingVertical -= spacingVertical > tolerance ? tolerance : 0;

            return getNextPosition(autoPositioning, container, (float)width, (float)height, (float)spacingVertical, (float)spacingHorizontal, rectPrevious);
        }

        /// <summary>
        /// Recupera nova posição
        /// </summary>
        /// <param name="autoPositioning">Informações de posicionamento</param>
        /// <param name="container">Tamanho do container de exibição</param>
        /// <param name="width">largura da exibição</param>
        /// <param name="height">altura da exibição</param>
        /// <param name="spacingVertical">espaçamento vertical</param>
        /// <param name="spacingHorizontal">espaçamento horizontal</param>
        /// <param name="previous">informações da anterior</param>
        private Rectangle getNextPosition(PadesVisualAutoPositioning autoPositioning, Rectangle container, float width, float height,
            float spacingVertical, float spacingHorizontal, Rectangle previous = null)
        {
            // nextPage becomes true when the next slot does not fit in the previous rectangle's
            // row. The vertical step then moves to a new row instead of staying on the same one.
            var nextPage = false;
            float left;
            float bottom;


            // Calcula esquerda e direita
            switch (autoPositioning.HorizontalDirection)
            {
                // Right-to-left: the first slot touches the container's right edge, and each later
                // slot sits gap + width to the left of the previous one. When that would cross
                // container.Left, left keeps its right-edge value and a new row starts.
                case AutoPositioningHorizontalDirections.RightToLeft:
                    left = container.Right - width;
                    if (previous != null)
                    {
                        if ((previous.Left - spacingVertical - width) >= container.Left)
                        {
                            left = previous.Left - spacingVertical - width;
                        }
                        else
                        {
                            nextPage = true;
                        }
                    }

                    break;
                // Left-to-right, also used for unknown values. For example, with previous.Right
                // 200, gap 25, width 150 and container.Right 500, the check gives 375 ≤ 500, so
                // left = 225.
                case AutoPositioningHorizontalDirections.LeftToRight:
                default:
                    left = container.Left;
                    if (previous != null)
                    {
                        if ((previous.Right + spacingVertical + width) <= container.Right)
                        {
                            left = previous.Right + spacingVertical;
                        }
                        else
                        {
                            nextPage = true;
                        }
                    }

                    break;
            }

            // Calcula inferior (intermediário)
            switch (autoPositioning.VerticalDirection)
            {
                // Bottom-up: the first row sits on the container's bottom. A new row starts at
                // previous.Top plus the row spacing, and the result is null if that row would
                // extend past container.Top. The same row reuses previous.Bottom.
                case AutoPositioningVerticalDirections.BottomUp:
                    if (previous == null)
                    {
                        bottom = container.Bottom;
                    }
                    else
                    {
                        if (nextPage)
                        {
                            bottom = previous.Top + spacingHorizontal;
                            if (bottom + height > container.Top)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            bottom = previous.Bottom;
                        }
                    }

                    break;
                // Top-down, also used for unknown values. For example, with previous.Bottom 600,
                // spacing 10 and height 80, a new row starts at bottom 510. It returns null once
                // that drops below container.Bottom.
                case AutoPositioningVerticalDirections.TopDown:
                default:
                    if (previous == null)
                    {
                        bottom = container.Top - height;
                    }
                    else
                    {
                        if (nextPage)
                        {
                            bottom = previous.Bottom - spacingHorizontal - height;
                            if (bottom < container.Bottom)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            bottom = previous.Bottom;
                        }
                    }

                    break;
            }

            // Built from the lower-left corner plus the size, in page coordinates.
            return PdfRectangleUtil.CreateRectangle(left, bottom, width, height);
        }

        /// <summary>
        /// Calcula retangulo da assinatura
        /// </summary>
        private Rectangle computeSignatureRectangle()
        {
            Rectangle signatureRectangle;

            // Every Position that is not manual positioning is handled as auto-positioning through
            // the cast in the default branch.
            switch (visualRepresentation.Position)
            {
                case PadesVisualManualPositioning manualPositioning:
                    try
                    {
                        signatureRectangle = PdfRectangleUtil.CreateRelativeRectangle(manualPositioning.SignatureRectangle,
                            pointsPerCmFactor, getPageSize());
                    }
                    catch (InvalidParameterException ex)
                    {
                        throw new InvalidVisualRepresentationException("Visual Representation contains an invalid relative rectangle", ex);
                    }

                    break;
                default:
                    signatureRectangle =
                        setAutoPosition((PadesVisualAutoPositioning)visualRepresentation.Position, pointsPerCmFactor);
                    break;
            }

            return signatureRectangle;
        }

        /// <summary>
        /// Adiciona imagem na exibição
        /// </summary>
        private void setImage(PdfTemplate modifyOutputStream)
        {
            // Without image bytes, this step draws nothing and leaves the layer to the background
            // and text.
            if (visualRepresentation.Image == null || visualRepresentation.Image.Content == null)
                return;

            var image = iTextSharp.text.Image.GetInstance(visualRepresentation.Image.Content);

            // ScaleToFit keeps the image's aspect ratio, so at least one dimension is smaller than
            // the rectangle's.
            image.ScaleToFit(signatureRectangle.Width, signatureRectangle.Height);
            var isFitWidth = false;

            // If the container is wider in proportion than the image, the spare space is
            // horizontal and only the horizontal alignment applies. Otherwise only the vertical
            // alignment applies. For example, a 300×100 box and a 200×100 image leave 100 spare
            // width, and Center gives x = 150 − 100 = 50.
            var containerRatio = signatureRectangle.Width / signatureRectangle.Height;
            var imageRatio = (double)image.ScaledWidth / (double)image.ScaledHeight;

            if (containerRatio > imageRatio)
                isFitWidth = true;

            float xPosition = 0;
            float yPosition = 0;

            if (isFitWidth)
            {
                switch (visualRepresentation.Image.HorizontalAlign)
                {
                    case PadesHorizontalAlign.Left:
                        break;
                    case PadesHorizontalAlign.Right:
                        xPosition = signatureRectangle.Width - image.ScaledWidth;
                        break;
                    case PadesHorizontalAlign.Center:
                        xPosition = signatureRectangle.Width / 2 - image.ScaledWidth / 2;
                        break;
                    // An unmatched horizontal alignment falls back to right alignment. An
                    // unmatched vertical alignment below leaves y at 0, which is bottom alignment.
                    default:
                        xPosition = signatureRectangle.Width - image.ScaledWidth;
                        break;
                }
            }
            else
            {
                switch (visualRepresentation.Image.VerticalAlign)
                {
                    case PadesVerticalAlign.Center:
                        yPosition = signatureRectangle.Height / 2 - image.ScaledHeight / 2;
                        break;
                    case PadesVerticalAlign.Top:
                        yPosition = signatureRectangle.Height - image.ScaledHeight;
                        break;
                    case PadesVerticalAlign.Bottom:
                        break;
                }
            }

            // The save/restore pair limits the opacity graphics state to this image, so the text
            // drawn afterwards stays opaque.
            modifyOutputStream.SaveState();
            if (visualRepresentation.Image.Opacity < 100)
            {
                var gstate = new PdfGState();
                gstate.FillOpacity = (float)((visualRepresentation.Image.Opacity/100));
                modifyOutputStream.SetGState(gstate);
            }

            // The matrix scales the image to its fitted size without rotation and moves it to the
            // computed offset within the layer.
            modifyOutputStream.AddImage(image, image.ScaledWidth, 0, 0, image.ScaledHeight, xPosition, yPosition);
            modifyOutputStream.RestoreState();
        }

        /// <summary>
        /// Desenha o plano de fundo
        /// </summary>
        private void drawBackground(PdfContentByte outputStream, Color backgroundColor)
        {
            // A fully transparent color skips the background entirely.
            if (backgroundColor.A == 0)
                return;

            // The fill path is built in a duplicate content buffer and appended with Add. This way
            // it follows the graphics state set on outputStream and runs inside its save/restore
            // pair.
            var bgPdfLayer = outputStream.Duplicate;
            outputStream.SaveState();

            bgPdfLayer.SetColorFill(new iTextSharp.text.BaseColor(backgroundColor));
            if (backgroundColor.A < 255)
            {
                // Maps the 0–255 alpha to a 0–1 opacity. For example, A = 128 gives about 0.502.
                var FillAlpha = new PdfGState
                {
                    FillOpacity = (float)(backgroundColor.A / 255.0)
                };
                outputStream.SetGState(FillAlpha);
            }

            // The path covers the whole layer, from (0,0) to the rectangle's width and height.
            bgPdfLayer.MoveTo(0, 0);
            bgPdfLayer.LineTo(signatureRectangle.Width, 0);
            bgPdfLayer.LineTo(signatureRectangle.Width, signatureRectangle.Height);
            bgPdfLayer.LineTo(0, signatureRectangle.Height);
            bgPdfLayer.Fill();

            outputStream.Add(bgPdfLayer);
            // Restores the state so the background opacity does not carry over to the image and
            // text drawn next.
            outputStream.RestoreState();
        }

        /// <summary>
        /// Wraps the phrase in a one-column, full-width table whose single borderless cell has the
        /// container's height as its fixed height. This lets the cell's vertical alignment place
        /// the text within the container.
        /// </summary>
        internal static PdfPTable CreateTextTable(Phrase phrase, Rectangle rect, PadesHorizontalAlign horizontalAlign, PadesVerticalAlign verticalAlign, double spacing)
        {
            var hAlign = GetITextSharpHorizontalAlign(horizontalAlign);
            var vAlign = GetITextSharpVerticalAlign(verticalAlign);

            var offset = (float)spacing;
            var padding = 0f;
            if (vAlign == iTextSharp.text.Element.ALIGN_BOTTOM)
            {
                // For bottom alignment, the bottom padding is 0.28 times the largest chunk font
                // size in the phrase. For example, 12-point text gives 3.36 points.
                padding = phrase.ToList().FindAll(r => r is iTextSharp.text.Chunk).Max(r => (r as iTextSharp.text.Chunk).Font.Size) * .28f;
            }

            var table = new PdfPTable(1);
            table.SetWidths(new[] { 1 });
            table.WidthPercentage = 100;
            var cell = new PdfPCell(phrase)
            {
                HorizontalAlignment = hAlign,
                VerticalAlignment = vAlign,
                FixedHeight = rect.Height,
                PaddingBottom = padding,
                PaddingTop = 0,
                PaddingLeft = 0,
                PaddingRight = 0,
                Border = 0
            };
            // A fixed leading of 0 plus a multiplied leading makes each line height equal to
            // spacing times the font size. For example, 1.2 at 10 points gives 12.
            cell.SetLeading(0, offset);
            table.AddCell(cell);
            return table;
        }

        /// <summary>
        /// Converte o enum PadesHorizontalAlign para o valor equivalente no iTextSharp
        /// </summary>
        internal static int GetITextSharpHorizontalAlign(PadesHorizontalAlign horizontalAlign)
        {
            // Unknown values fall back to left alignment.
            switch (horizontalAlign)
            {
                case PadesHorizontalAlign.Left: return Element.ALIGN_LEFT;
                case PadesHorizontalAlign.Center: return Element.ALIGN_CENTER;
                case PadesHorizontalAlign.Right: return Element.ALIGN_RIGHT;
                default: return Element.ALIGN_LEFT;
            }
        }

        /// <summary>
        /// Converts the text-specific alignment enum into the general one that CreateTextTable
        /// accepts. Unknown values become Left.
        /// </summary>
        internal static PadesHorizontalAlign GetHorizontalAlign(PadesTextHorizontalAlign horizontalAlign)
        {
            switch (horizontalAlign)
            {
                case PadesTextHorizontalAlign.Left: return PadesHorizontalAlign.Left;
                case PadesTextHorizontalAlign.Center: return PadesHorizontalAlign.Center;
                case PadesTextHorizontalAlign.Right: return PadesHorizontalAlign.Right;
                default: return PadesHorizontalAlign.Left;
            }
        }

        /// <summary>
        /// Converte o enum PadesVerticalAlign para o valor equivalente no iTextSharp
        /// </summary>
        internal static int GetITextSharpVerticalAlign(PadesVerticalAlign verticalAlign)
        {
            // Unknown values fall back to top alignment.
            switch (verticalAlign)
            {
                case PadesVerticalAlign.Top: return Element.ALIGN_TOP;
                case PadesVerticalAlign.Center: return Element.ALIGN_MIDDLE;
                case PadesVerticalAlign.Bottom: return Element.ALIGN_BOTTOM;
                default: return Element.ALIGN_TOP;
            }
        }
    }
}
