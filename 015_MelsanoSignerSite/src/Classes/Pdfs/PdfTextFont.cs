using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <summary>
    /// A font used to decode a PDF document's page content streams into text.
    /// </summary>
    public class PdfTextFont
    {
        private const Double DefaultAscent = 0.8; // Used only when the font declares none
        private const Double DefaultDescent = -0.2; // ditto
        private const Double DefaultCompositeWidth = 1000; // Type0 fonts default to 1000
        private const Int32 MaxCompositeCode = 0xFFFF; // Composite font codes are decoded from two bytes

        private readonly Boolean isComposite;
        private readonly PdfToUnicodeCMap toUnicode;
        private readonly BaseFont baseFont;
        private readonly Dictionary<Int32, Double> widths = new();
        private readonly Double defaultWidth;
        private readonly Double glyphSpaceScale; // Text space size =  glyph space size * glyphSpaceScale

        public Double Ascent { get; }

        public Double Descent { get; }

        /// <summary>
        /// reference may be null. The font then has no BaseFont and relies only on its dictionary.
        /// </summary>
        public PdfTextFont(PdfDictionary font, PrIndirectReference reference)
        {
            var subtype = font.GetAsName(PdfName.Subtype);
            isComposite = PdfName.Type0.Equals(subtype);

            // Only type 3 fonts can be defined with a different font matrix
            glyphSpaceScale = (PdfName.Type3.Equals(subtype) ? font.GetAsArray(PdfName.Fontmatrix)?.GetAsNumber(0) : null)?.DoubleValue ?? 0.001;

            // Without a ToUnicode CMap, a composite font decodes every code to empty text.
            var to_unicode = PdfReader.GetPdfObject(font.Get(PdfName.Tounicode)) as PrStream;
            if (to_unicode != null)
            {
                toUnicode = PdfToUnicodeCMap.Parse(PdfReader.GetStreamBytes(to_unicode));
            }

            var metrics = font;

            if (isComposite)
            {
                // A composite font's widths and descriptor live in its first descendant font. The
                // Type0 dictionary itself is used when none is present.
                metrics = font.GetAsArray(PdfName.Descendantfonts)?.GetAsDict(0) ?? font;
                defaultWidth = metrics.GetAsNumber(PdfName.Dw)?.DoubleValue ?? DefaultCompositeWidth;
                readCompositeWidths(metrics);
            }
            else
            {
                // Only simple fonts get a BaseFont. If creating it fails, decoding falls back to
                // the Widths array and identity codes.
                baseFont = tryCreateBaseFont(reference);
                readSimpleWidths(font);
            }

            var descriptor = metrics.GetAsDict(PdfName.Fontdescriptor);

            // The descriptor value is used first, then the BaseFont metric requested at size 1000.
            // Both are in thousandths: an Ascent of 718 becomes 0.718, and a missing or
            // non-positive value becomes 0.8.
            Ascent = positiveOrDefault(descriptor?.GetAsNumber(PdfName.Ascent)?.DoubleValue
                                        ?? baseFont?.GetFontDescriptor(BaseFont.ASCENT, 1000), DefaultAscent);
            // Descent is negated around positiveOrDefault: -207 becomes 0.207 there and ends as
            // -0.207.
            Descent = -positiveOrDefault(-(descriptor?.GetAsNumber(PdfName.Descent)?.DoubleValue
                                          ?? baseFont?.GetFontDescriptor(BaseFont.DESCENT, 1000)), -DefaultDescent);
        }

        /// <summary>
        /// Decodes text-show operator operands into characters, with their widths and whether each character is a written space.
        /// </summary>
        /// <remarks>
        /// First applicable rule wins:
        ///   1. ToUnicode CMap — carries the PDF's own writer's encoding intent. This library's
        ///      UnicodeDifferences table is indexed by Adobe Standard Encoding codes, however
        ///      embedded TrueType fonts typically place glyphs in the Windows ANSI (CP1252) slots
        ///      instead, so the UD table can swap adjacent accented letters (a↔à, o↔ò).
        ///   2. UnicodeDifferences — explicit glyph-name → Unicode mapping from the font's
        ///      encoding. Used when ToUnicode is absent.
        ///   3. Latin-1 identity fallback — for standard fonts (Helvetica/Times/Courier etc.)
        ///      whose glyph table is rendered in Latin-1, not Standard Encoding.
        /// </remarks>
        public IEnumerable<PdfTextCharacter> Decode(Byte[] bytes)
        {
            if (isComposite)
            {
                // Codes are read as big-endian byte pairs. A trailing odd byte is dropped.
                for (var i = 0; i + 1 < bytes.Length; i += 2)
                {
                    var code = (bytes[i] << 8) + bytes[i + 1];
                    // Unmapped codes still carry their width, so glyph positions keep advancing.
                    yield return new PdfTextCharacter(toUnicode?.Lookup(code) ?? String.Empty, getWidth(code), IsSingleByteSpace: false);
                }
            }
            else
            {
                foreach (var @byte in bytes)
                {
                    yield return new PdfTextCharacter(toUnicode?.Lookup(@byte) ?? getSimpleFontText(@byte), getWidth(@byte), IsSingleByteSpace: @byte == 0x20);
                }
            }
        }

        private Double getWidth(Int32 code)
        {
            // A width of 500 with scale 0.001 is 0.5 text space units. Simple fonts never set
            // defaultWidth, so a code without a width there counts as 0.
            return (widths.TryGetValue(code, out var w) ? w : defaultWidth) * glyphSpaceScale;
        }

        private String getSimpleFontText(Int32 code)
        {
            var diff = baseFont?.UnicodeDifferences;
            // '\0' means the table has no entry. Codes outside the table or unmapped in it decode
            // as the code itself.
            var unicode = diff != null && code < diff.Length ? diff[code] : '\0';

            return ((Char)(unicode != '\0' ? unicode : (UInt16)code)).ToString();
        }

        /// <summary>
        /// BaseFont widths go in first so that entries from the font's Widths array overwrite them.
        /// </summary>
        private void readSimpleWidths(PdfDictionary font)
        {
            // Attention: this includes standard fonts
            var metrics = baseFont?.Widths;
            if (metrics != null)
            {
                for (var i = 0; i < metrics.Length; i++)
                {
                    widths[i] = metrics[i];
                }
            }

            // Widths declared in the font dictionary itself take precedence
            var embedded_widths = font.GetAsArray(PdfName.Widths);
            // Widths[i] belongs to code FirstChar + i. With FirstChar 32, Widths[0] is the width
            // of code 32.
            var first_char = font.GetAsNumber(PdfName.Firstchar)?.IntValue ?? 0;
            for (var i = 0; embedded_widths != null && i < embedded_widths.Size; i++)
            {
                var width = embedded_widths.GetAsNumber(i);
                if (width != null)
                {
                    widths[first_char + i] = width.DoubleValue;
                }
            }
        }

        private void readCompositeWidths(PdfDictionary descendantFont)
        {
            // Per PDF 32000-1 §9.7.4.3, the '/W' array: series of `c [w1 w2 ... wn]` pairs and `c_first c_last w` triples
            var w = descendantFont.GetAsArray(PdfName.W);
            for (var i = 0; w != null && i + 1 < w.Size; )
            {
                var first = w.GetAsNumber(i);
                if (first == null)
                {
                    // A malformed entry stops parsing. Widths read so far are kept, and all other
                    // codes fall back to DW.
                    break;
                }

                var list = w.GetAsArray(i + 1);
                if (list != null)
                {
                    for (var n = 0; n < list.Size; n++)
                    {
                        // "10 [500 600]" gives code 10 width 500 and code 11 width 600. Missing
                        // numbers take DW.
                        widths[first.IntValue + n] = list.GetAsNumber(n)?.DoubleValue ?? defaultWidth;
                    }
                    i += 2;
                }
                else
                {
                    // The range form needs three entries: "20 30 250" gives codes 20 to 30 width
                    // 250.
                    if (i + 2 >= w.Size)
                    {
                        break;
                    }
                    var last = w.GetAsNumber(i + 1);
                    var width = w.GetAsNumber(i + 2);
                    if (last == null || width == null)
                    {
                        break;
                    }

                    // Only codes that two bytes can express are ever looked up
                    var lastCode = Math.Min(last.IntValue, MaxCompositeCode);
                    // A negative first code is clamped to 0.
                    for (var code = Math.Max(first.IntValue, 0); code <= lastCode; code++)
                    {
                        widths[code] = width.DoubleValue;
                    }
                    i += 3;
                }
            }
        }

        private static BaseFont tryCreateBaseFont(PrIndirectReference reference)
        {
            if (reference == null)
            {
                return null;
            }

            // Any failure yields null instead of an exception.
            try
            {
                return BaseFont.CreateFont(reference);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 718 with a default of 0.8 gives 0.718. Zero, negative or null values give the default.
        /// </summary>
        private static Double positiveOrDefault(Double? value, Double defaultValue)
        {
            // Font metrics are declared in thousandths of a text space unit
            return value > 0 ? value.Value / DefaultCompositeWidth : defaultValue;
        }
    }
}
