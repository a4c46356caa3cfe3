/*
 * Replays one page's content-stream operators, tracking the graphics state and the two text
 * matrices, and turns each decoded character into a glyph with a page-space bounding box. Read
 * builds a fresh instance per page and runs process over the page content with the page's
 * resources, then returns the collected glyphs. process recurses into form XObjects through
 * drawFormXObject, which saves the state before the nested stream and restores it afterwards.
 * Fonts are looked up in the current resources and cached by dictionary instance, in a cache the
 * caller may share across pages; operators not listed in process are ignored.
 */
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <summary>
    /// Walks the content stream of a single PDF page to collect the text it draws,
    /// recording where each text run is painted (a <see cref="PdfGlyph"/> per
    /// decodable code). Text drawn inside form XObjects (<c>Do</c>) is included too;
    /// inline image data is skipped.
    /// </summary>
    public class PdfPageTextReader
    {
        /// <summary>
        /// A Do met at this depth is skipped, so a form that draws itself, directly or through
        /// others, stops after ten levels instead of recursing without end.
        /// </summary>
        private const int MaxFormXObjectDepth = 10;

        private readonly PdfReader reader;

        /// <summary>
        /// Keyed by instance, so one font dictionary object maps to one decoded font; passing the
        /// same cache to several Read calls reuses fonts across pages.
        /// </summary>
        private readonly Dictionary<PdfDictionary, PdfTextFont> fonts;

        private readonly List<PdfGlyph> glyphs = new();

        /// <summary>
        /// q and Q push and pop clones of this, and drawFormXObject swaps in a clone while a form
        /// runs.
        /// </summary>
        private GraphicsState state = new();

        /// <summary>
        /// textMatrix places the next glyph and moves after each character; textLineMatrix marks
        /// the start of the current line, from which Td, TD, T* and the quote operators step. BT
        /// resets both to identity.
        /// </summary>
        private PdfMatrix textMatrix = PdfMatrix.Identity;
        private PdfMatrix textLineMatrix = PdfMatrix.Identity;

        private PdfPageTextReader(PdfReader reader, Dictionary<PdfDictionary, PdfTextFont> fonts)
        {
            this.reader = reader;
            this.fonts = fonts;
        }

        /// <summary>
        /// Creates a cache to share between pages of a document: the same font
        /// dictionaries are then decoded only once.
        /// </summary>
        public static Dictionary<PdfDictionary, PdfTextFont> CreateFontCache()
        {
            return new Dictionary<PdfDictionary, PdfTextFont>(
                ReferenceEqualityComparer.Instance);
        }

        public static List<PdfGlyph> Read(PdfReader reader, int pageNumber)
        {
            return Read(reader, pageNumber, CreateFontCache());
        }

        public static List<PdfGlyph> Read(PdfReader reader, int pageNumber, Dictionary<PdfDictionary, PdfTextFont> fonts)
        {
            PdfPageTextReader p = new PdfPageTextReader(reader, fonts);
            // When the page dictionary has no Resources entry, resources is null, every font and
            // XObject lookup yields null, and no text is recorded.
            PdfDictionary page = reader.GetPageN(pageNumber);
            p.process(reader.GetPageContent(pageNumber), page.GetAsDict(PdfName.Resources));
            return p.glyphs;
        }

        private void process(byte[] content, PdfDictionary? resources, int depth = 0)
        {
            PdfContentParser ps = new PdfContentParser(new PrTokeniser(content));
            List<PdfObject> operands = new List<PdfObject>();
            Stack<GraphicsState> stack = new Stack<GraphicsState>();
            // Parse fills operands with the operands followed by the operator and returns an empty
            // list at the end of the stream.
            while (ps.Parse(operands).Count > 0)
            {
                string name = operands[^1].ToString();
                switch (name)
                {
                    // The stack is local to this call, so a Q inside a form cannot pop state saved
                    // by the caller; an unbalanced Q is ignored.
                    case "q":
                        stack.Push(state.Clone());
                        break;
                    case "Q":
                        if (stack.Count > 0)
                        {
                            state = stack.Pop();
                        }
                        break;
                    case "cm":
                    {
                        // The new matrix is applied before the current CTM: with CTM a translation
                        // by (100, 0) and cm 2 0 0 2 0 0, point (1, 0) becomes (2, 0) and then
                        // (102, 0).
                        state.Ctm = toMatrix(operands).Multiply(state.Ctm);
                        break;
                    }
                    case "BT":
                        textLineMatrix = textMatrix = PdfMatrix.Identity;
                        break;
                    case "Tf":
                        state.Font = getFont(resources, operands[0] as PdfName);
                        state.FontSize = number(operands, 1);
                        break;
                    case "Tc":
                        state.CharSpacing = number(operands, 0);
                        break;
                    case "Tw":
                        state.WordSpacing = number(operands, 0);
                        break;
                    case "Tz":
                        // Tz is a percentage, so Tz 50 is stored as 0.5.
                        state.HorizontalScaling = number(operands, 0) / 100;
                        break;
                    case "TL":
                        state.Leading = number(operands, 0);
                        break;
                    case "Ts":
                        state.Rise = number(operands, 0);
                        break;
                    case "Td":
                        moveTextLine(number(operands, 0), number(operands, 1));
                        break;
                    case "TD":
                        // TD also sets the leading to minus its y operand: TD 0 -14 makes later T*
                        // lines move down 14.
                        state.Leading = -number(operands, 1);
                        moveTextLine(number(operands, 0), number(operands, 1));
                        break;
                    case "Tm":
                        textLineMatrix = textMatrix = toMatrix(operands);
                        break;
                    case "T*":
                        moveTextLine(0, -state.Leading);
                        break;
                    case "Tj":
                        show(operands[0] as PdfString);
                        break;
                    case "'":
                        moveTextLine(0, -state.Leading);
                        show(operands[0] as PdfString);
                        break;
                    case "\"":
                        state.WordSpacing = number(operands, 0);
                        state.CharSpacing = number(operands, 1);
                        moveTextLine(0, -state.Leading);
                        show(operands[2] as PdfString);
                        break;
                    case "TJ":
                        showArray(operands[0] as PdfArray);
                        break;
                    case "Do":
                        // Beyond the depth limit the form is silently not drawn.
                        if (depth < MaxFormXObjectDepth)
                        {
                            drawFormXObject(resources, operands[0] as PdfName, depth);
                        }
                        break;
                    case "ID":
                        // Inline image samples are raw bytes that the tokeniser cannot read as
                        // objects, so they are skipped up to the EI marker.
                        skipInlineImageData(ps.GetTokeniser());
                        break;
                }
            }
        }

        private void moveTextLine(double x, double y)
        {
            // The offset is applied before the line matrix, so it is measured in the current text
            // space, and both matrices land on the new line start.
            textMatrix = textLineMatrix = PdfMatrix.Translation(x, y).Multiply(textLineMatrix);
        }

        private void showArray(PdfArray? array)
        {
            if (array is null)
            {
                return;
            }
            foreach (PdfObject item in array.ArrayList)
            {
                if (item is PdfNumber adjustment)
                {
                    // TJ numbers are thousandths of a text-space unit and are subtracted: -250 at
                    // font size 12 and scaling 1 moves right by 3, a positive value moves left.
                    advance(-adjustment.DoubleValue / 1000 * state.FontSize * state.HorizontalScaling);
                }
                else
                {
                    show(item as PdfString);
                }
            }
        }

        private void show(PdfString? text)
        {
            PdfTextFont? font = state.Font;
            if (text is null || font is null)
            {
                return;
            }
            // A string may decode into several characters, and each one both places a glyph and
            // advances textMatrix.
            foreach (PdfTextCharacter ch in font.Decode(text.GetBytes()))
            {
                // Combines font size, horizontal scaling and rise with textMatrix and the CTM, so
                // the glyph's width, ascent and descent map straight to page space.
                PdfMatrix renderMatrix = new PdfMatrix(
                    state.FontSize * state.HorizontalScaling, 0,
                    0, state.FontSize,
                    0, state.Rise)
                    .Multiply(textMatrix)
                    .Multiply(state.Ctm);
                // Characters with empty text still advance the position but add no glyph.
                if (ch.Text.Length > 0)
                {
                    glyphs.Add(toGlyph(ch.Text, renderMatrix, ch.Width, font.Ascent, font.Descent));
                }
                // Word spacing is added only for a single-byte space code, as PDF defines it.
                double extraSpacing = ch.IsSingleByteSpace ? state.WordSpacing : 0;
                // Example: width 0.5, size 10, Tc 1, no word spacing, scaling 1 gives an advance
                // of 6.
                advance(((ch.Width * state.FontSize) + state.CharSpacing + extraSpacing)
                    * state.HorizontalScaling);
            }
        }

        private void advance(double x)
        {
            textMatrix = PdfMatrix.Translation(x, 0).Multiply(textMatrix);
        }

        /// <summary>
        /// The four corners are transformed and their minima and maxima taken, so a rotated or
        /// skewed glyph still gets an axis-aligned box holding it.
        /// </summary>
        private static PdfGlyph toGlyph(string text, PdfMatrix renderMatrix, double width, double ascent, double descent)
        {
            (double x, double y)[] corners =
            [
                renderMatrix.Transform(0, descent),
                renderMatrix.Transform(width, descent),
                renderMatrix.Transform(0, ascent),
                renderMatrix.Transform(width, ascent),
            ];
            return new PdfGlyph(
                text,
                Left: corners.Min(c => c.x),
                Bottom: corners.Min(c => c.y),
                Right: corners.Max(c => c.x),
                Top: corners.Max(c => c.y));
        }

        /// <summary>
        /// Looks the name up in the Font entry of the current resources and dereferences it; when
        /// nothing resolves, the font becomes null and show records nothing until the next Tf finds
        /// one.
        /// </summary>
        private PdfTextFont? getFont(PdfDictionary? resources, PdfName? name)
        {
            PdfObject? fontObject = name is null
                ? null
                : resources?.GetAsDict(PdfName.Font)?.Get(name);
            PdfDictionary? fontDict = PdfReader.GetPdfObject(fontObject) as PdfDictionary;
            if (fontDict is null)
            {
                return null;
            }
            if (!fonts.TryGetValue(fontDict, out PdfTextFont? cached))
            {
                // The indirect reference is passed only when the resource entry was one; a direct
                // font dictionary passes null.
                cached = new PdfTextFont(
                    fontDict,
                    fontObject as PrIndirectReference);
                fonts[fontDict] = cached;
            }
            return cached;
        }

        private void drawFormXObject(PdfDictionary? resources, PdfName? name, int depth)
        {
            PdfObject? xobject = name is null
                ? null
                : resources?.GetAsDict(PdfName.Xobject)?.Get(name);
            PrStream? form = PdfReader.GetPdfObject(xobject) as PrStream;
            // XObjects whose Subtype is not Form, such as images, are ignored.
            if (form is null || PdfName.Form.Equals(form.GetAsName(PdfName.Subtype)) == false)
            {
                return;
            }
            // Saved so that whatever the form changes in the state and text matrices does not
            // carry over to the content after Do.
            GraphicsState savedState = state;
            PdfMatrix savedTextMatrix = textMatrix;
            PdfMatrix savedTextLineMatrix = textLineMatrix;
            state = state.Clone();
            PdfArray? formMatrixObject = form.GetAsArray(PdfName.Matrix);
            if (formMatrixObject is not null)
            {
                // The form's Matrix is applied before the CTM, mapping form space into the current
                // user space.
                state.Ctm = toMatrix(formMatrixObject.ArrayList).Multiply(state.Ctm);
            }
            process(
                PdfReader.GetStreamBytes(form),
                form.GetAsDict(PdfName.Resources) ?? resources,
                depth + 1);
            state = savedState;
            textMatrix = savedTextMatrix;
            textLineMatrix = savedTextLineMatrix;
        }

        /// <summary>
        /// Skips binary image samples by scanning for the <c>EI</c> end marker,
        /// preceded by whitespace and followed by whitespace or the end of the stream.
        /// </summary>
        private static void skipInlineImageData(PrTokeniser tokeniser)
        {
            // prev starts as a space so an EI at the very start of the data also matches; the loop
            // slides a window of prev, c, n and the lookahead next, and on return the tokeniser
            // has consumed the byte after I. If the stream ends first, the loop just stops.
            int prev = 32;
            int c = tokeniser.Read();
            int n = tokeniser.Read();
            while (n != -1)
            {
                int next = tokeniser.Read();
                if (PrTokeniser.IsWhitespace(prev) && c == 'E' && n == 'I'
                    && (next == -1 || PrTokeniser.IsWhitespace(next)))
                {
                    return;
                }
                prev = c;
                c = n;
                n = next;
            }
        }

        private static PdfMatrix toMatrix(IList<PdfObject> operands)
        {
            return new PdfMatrix(
                number(operands, 0), number(operands, 1),
                number(operands, 2), number(operands, 3),
                number(operands, 4), number(operands, 5));
        }

        private static double number(IList<PdfObject> operands, int index)
        {
            // Missing or non-numeric operands read as 0, so a Tf without a size sets size 0.
            return index < operands.Count && operands[index] is PdfNumber n ? n.DoubleValue : 0;
        }

        private class GraphicsState
        {
            public PdfMatrix Ctm = PdfMatrix.Identity;

            public PdfTextFont? Font;
            public double FontSize;

            public double CharSpacing;
            public double WordSpacing;
            /// <summary>
            /// Stored as a fraction: 1 means 100 percent.
            /// </summary>
            public double HorizontalScaling = 1;
            public double Leading;
            public double Rise;

            public GraphicsState Clone()
            {
                // A shallow copy: the matrix struct and numbers are copied, while Font still
                // points at the same cached font instance.
                return (GraphicsState)MemberwiseClone();
            }
        }
    }
}
