/*
 * Builds a character-code-to-Unicode dictionary from a font's ToUnicode CMap stream. Parse
 * tokenizes the stream with iTextSharp's content parser, which yields each operator after its
 * operands. Only bfchar and bfrange blocks are read, and every other operator is ignored. Source
 * codes become big-endian integers and destinations are decoded as UTF-16BE. Lookup returns null
 * for unmapped codes so callers can fall back to other decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <summary>
    /// A font's ToUnicode CMap — its mapping from character codes to Unicode text.
    /// </summary>
    public class PdfToUnicodeCMap
    {
        /// <summary>
        /// Caps the span of a single bfrange so its loop stays bounded.
        /// </summary>
        private const Int32 MaxRangeLength = 0x10000; // Two bytes can have at most this amount of values

        private readonly Dictionary<Int32, String> map = new();

        public String Lookup(Int32 code)
        {
            return map.TryGetValue(code, out var text) ? text : null;
        }

        public static PdfToUnicodeCMap Parse(Byte[] content)
        {
            var cmap = new PdfToUnicodeCMap();
            var parser = new PdfContentParser(new PrTokeniser(content));
            var operands = new List<PdfObject>();
            // An empty operand list signals the end of the content.
            while (parser.Parse(operands).Count > 0)
            {
                var last = operands.Count - 1; // The operator comes last in the operand list
                switch (operands[last].ToString())
                {
                    case "endbfchar":
                        // Operands are read as code/text pairs before the operator. A trailing
                        // unpaired operand is ignored, and non-string entries are skipped in
                        // addChar.
                        for (var i = 0; i + 1 < last; i += 2)
                        {
                            cmap.addChar(operands[i] as PdfString, operands[i + 1] as PdfString);
                        }
                        break;
                    case "endbfrange":
                        // Operands are read as low/high/destination triples, and any leftover
                        // operands are ignored.
                        for (var i = 0; i + 2 < last; i += 3)
                        {
                            cmap.addRange(operands[i] as PdfString, operands[i + 1] as PdfString, operands[i + 2]);
                        }
                        break;
                }
            }
            return cmap;
        }

        private void addChar(PdfString code, PdfString text)
        {
            if (code != null && text != null)
            {
                // A later mapping for the same code overwrites an earlier one.
                map[toCode(code.GetBytes())] = Encoding.BigEndianUnicode.GetString(text.GetBytes());
            }
        }

        private void addRange(PdfString low, PdfString high, PdfObject destination)
        {
            if (low == null || high == null)
            {
                return;
            }

            var from = toCode(low.GetBytes());
            // A high code of 0xFFFFFF with a low code of 0x20 is capped at 0x10020.
            var to = Math.Min(toCode(high.GetBytes()), from + MaxRangeLength); // A malformed 'to' code should not be allowed to make this loop forever

            switch (destination)
            {
                case PdfArray array:
                    // The n-th array string maps to code from + n, stopping at whichever ends
                    // first, the range or the array.
                    for (var code = from; code <= to && code - from < array.Size; code++)
                    {
                        var text = array.GetAsString(code - from);
                        if (text != null)
                        {
                            map[code] = Encoding.BigEndianUnicode.GetString(text.GetBytes());
                        }
                    }
                    break;

                case PdfString start:
                    var bytes = start.GetBytes();
                    if (bytes.Length == 0)
                    {
                        break;
                    }

                    for (var code = from; code <= to; code++)
                    {
                        var text = bytes.ToArray(); // Each code is its own string, not just another reference to the same one
                        // Only the last byte is offset: start <0041> with from 0x20 gives code
                        // 0x22 the bytes <0043>, "C".
                        text[text.Length - 1] = (Byte)(bytes[bytes.Length - 1] + (code - from));
                        map[code] = Encoding.BigEndianUnicode.GetString(text);
                    }
                    break;
            }
        }

        private static Int32 toCode(Byte[] bytes)
        {
            // <01 2A> becomes 0x012A, which is 298.
            return bytes.Aggregate(0, (code, b) => (code << 8) + b);
        }
    }
}
