/*
 * Finds where fixed text anchors or regular-expression matches are drawn on a PDF's pages and
 * reports each hit as a rectangle. readPages decodes one page at a time into glyphs, and
 * buildPageText flattens those glyphs into whitespace-free text plus a parallel list that maps
 * each character back to its glyph. Anchor search (findInto) and pattern search (FindMatches) both
 * run over that flattened text. toOccurrence then turns a character range into the union of its
 * glyph boxes, measured from the page's upper-left corner. getDrawnText rebuilds readable text
 * with spaces for pattern matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Classes.Pdfs
{
    public static class PdfTextAnchorFinder
    {
        // Consecutive glyphs further apart than this fraction of the glyph height are treated as a word gap
        private const Double WordGapToGlyphHeightRatio = 0.25;

        /// <summary>
        /// Anchors whose normalized text is empty are not keys of the result, so callers must not
        /// assume every requested anchor is present. Returning early avoids opening the PDF when
        /// nothing can match.
        /// </summary>
        public static Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>> Find(Stream pdf, IEnumerable<PdfTextAnchor> anchors)
        {
            var result = emptyOccurrencesOf(anchors);
            if (result.Count == 0)
            {
                return result;
            }

            // readPages is lazy, but findInto enumerates it fully before this reader is disposed
            // when the method returns.
            using var reader = new PdfReader(pdf, forceRead: false);

            findInto(result, reader);
            return result;
        }

        /// <summary>
        /// The reader belongs to the caller and is not disposed here.
        /// </summary>
        public static Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>> Find(PdfReader reader, IEnumerable<PdfTextAnchor> anchors)
        {
            var result = emptyOccurrencesOf(anchors);

            if (result.Count > 0)
            {
                findInto(result, reader);
            }

            return result;
        }

        private static Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>> emptyOccurrencesOf(IEnumerable<PdfTextAnchor> anchors)
        {
            // Distinct keeps ToDictionary from throwing on duplicate anchors. Empty text is
            // dropped because IndexOf with an empty needle returns the same index every time, so
            // the search loop would never advance.
            return anchors.Distinct()
                .Where(a => !String.IsNullOrEmpty(a.NormalizedText))
                .ToDictionary(a => a, _ => new List<PdfTextAnchorOccurrence>());
        }

        private static void findInto(Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>> result, PdfReader reader)
        {
            foreach (var page in readPages(reader))
            {
                foreach (var anchor in result.Keys)
                {
                    var comparison = anchor.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                    var needle = anchor.NormalizedText;
                    // The page text has no whitespace, so an anchor matches even when its
                    // characters are drawn with spaces or line breaks between them.
                    var index = page.Text.IndexOf(needle, comparison);

                    while (index >= 0)
                    {
                        result[anchor].Add(toOccurrence(page, index, needle.Length));

                        // Searching resumes after the whole match, so occurrences never overlap:
                        // "aa" in "aaa" is found once, at 0.
                        index = page.Text.IndexOf(needle, index + needle.Length, comparison);
                    }
                }
            }
        }

        public static List<PdfTextPatternMatch> FindMatches(Stream pdf, Regex pattern)
        {
            return FindMatches(pdf, pattern, out _);
        }

        /// <summary>
        /// pageCount counts every page, including pages without text that readPages skips. It is
        /// set even when there are no matches.
        /// </summary>
        public static List<PdfTextPatternMatch> FindMatches(Stream pdf, Regex pattern, out Int32 pageCount)
        {
            var result = new List<PdfTextPatternMatch>();

            using var reader = new PdfReader(pdf, forceRead: false);
            pageCount = reader.NumberOfPages;

            foreach (var page in readPages(reader))
            {
                foreach (Match m in pattern.Matches(page.Text))
                {
                    // An empty match would make getDrawnText index position Index - 1 and give
                    // toOccurrence no glyphs to bound.
                    if (m.Length > 0)
                    {
                        result.Add(new PdfTextPatternMatch(m, getDrawnText(page, m.Index, m.Length), toOccurrence(page, m.Index, m.Length)));
                    }
                }
            }

            return result;
        }

        // One page's text without whitespace, each character recording which glyph it came from.
        // A multi-character glyph (a ligature, for instance) maps all of its characters to the same glyph,
        // while whitespace and glyphs without text are kept in Glyphs but contribute nothing to Text.
        private record PageText(Int32 PageNumber, Rectangle Bounds, String Text, List<PdfGlyph> Glyphs, List<Int32> GlyphIndexes);

        // Pages that carry text, decoded one page at a time
        private static IEnumerable<PageText> readPages(PdfReader reader)
        {
            // Fonts are shared between pages, so each font is decoded at most once
            var fonts = PdfPageTextReader.CreateFontCache();

            // Page numbers are 1-based.
            for (var pageNumber = 1; pageNumber <= reader.NumberOfPages; pageNumber++)
            {
                var glyphs = PdfPageTextReader.Read(reader, pageNumber, fonts);
                var (text, glyphIndexes) = buildPageText(glyphs);

                // Pages without text are never yielded, so they produce no hits.
                if (text.Length > 0)
                {
                    yield return new PageText(pageNumber, reader.GetPageSize(pageNumber), text, glyphs, glyphIndexes);
                }
            }
        }

        private static (String Text, List<Int32> GlyphIndexes) buildPageText(IReadOnlyList<PdfGlyph> glyphs)
        {
            var text = new StringBuilder();
            var glyphIndexes = new List<Int32>();

            for (var glyphIndex = 0; glyphIndex < glyphs.Count; glyphIndex++)
            {
                // A ligature glyph "fi" adds two characters, both mapped to this glyph index. A
                // space glyph adds none. This keeps GlyphIndexes.Count equal to Text.Length.
                var normalized = PdfTextAnchor.RemoveWhitespace(glyphs[glyphIndex].Text);

                for (var charIndex = 0; charIndex < normalized.Length; charIndex++)
                {
                    text.Append(normalized[charIndex]);
                    glyphIndexes.Add(glyphIndex);
                }
            }

            return (text.ToString(), glyphIndexes);
        }

        // The text as it is actually drawn: words are often placed apart instead of being separated by a
        // space character, so a space is restored wherever the gap between two adjacent glyphs is too
        // wide for them to be one word
        private static String getDrawnText(PageText page, Int32 textIndex, Int32 textLength)
        {
            // Whitespace glyphs between the first and last glyph have no characters in Text, but
            // they are walked again here and their text reappears.
            var firstGlyphIndex = page.GlyphIndexes[textIndex];
            var lastGlyphIndex = page.GlyphIndexes[textIndex + textLength - 1];
            var result = new StringBuilder();

            for (var glyphIndex = firstGlyphIndex; glyphIndex <= lastGlyphIndex; glyphIndex++)
            {
                var glyph = page.Glyphs[glyphIndex];

                // No gap check is made on the first glyph or on a glyph starting with whitespace,
                // and none after whitespace already appended, which avoids doubled spaces.
                if (glyphIndex > firstGlyphIndex
                    && !Char.IsWhiteSpace(glyph.Text.FirstOrDefault())
                    && !endsWithWhitespace(result))
                {
                    var previous = page.Glyphs[glyphIndex - 1];

                    // With a glyph 10 units tall, the threshold is 2.5. A gap of 3 from the
                    // previous glyph's right edge adds a space, and a gap of 2 does not.
                    if (glyph.Left - previous.Right > WordGapToGlyphHeightRatio * (glyph.Top - glyph.Bottom))
                    {
                        result.Append(' ');
                    }
                }

                result.Append(glyph.Text);
            }

            // Whitespace runs, whether drawn or inserted, collapse to single spaces and the ends
            // are trimmed.
            return Regex.Replace(result.ToString(), @"\s+", " ").Trim();
        }

        private static Boolean endsWithWhitespace(StringBuilder text)
        {
            return text.Length > 0 && Char.IsWhiteSpace(text[text.Length - 1]);
        }

        private static PdfTextAnchorOccurrence toOccurrence(PageText page, Int32 textIndex, Int32 textLength)
        {
            var left = Double.MaxValue;
            var bottom = Double.MaxValue;
            var right = Double.MinValue;
            var top = Double.MinValue;

            // Only glyphs that contributed characters to the range are bounded. Distinct counts a
            // ligature once. Callers always pass a positive length, so the MaxValue and MinValue
            // starting values are always replaced.
            foreach (var glyph in page.GlyphIndexes.Skip(textIndex).Take(textLength).Distinct().Select(i => page.Glyphs[i]))
            {
                left = Math.Min(left, glyph.Left);
                right = Math.Max(right, glyph.Right);
                bottom = Math.Min(bottom, glyph.Bottom);
                top = Math.Max(top, glyph.Top);
            }

            var pageBounds = page.Bounds;

            // Coordinates are relative to the page's upper-left corner, with y growing downwards
            return new PdfTextAnchorOccurrence(
                page.PageNumber,
                left - pageBounds.Left,
                pageBounds.Top - top,
                right - left,
                top - bottom,
                pageBounds.Width,
                pageBounds.Height);
        }
    }

    /// <summary>
    /// Produced by PdfTextFont.Decode. Width is already scaled to text space, and IsSingleByteSpace
    /// is true only for byte 0x20 in a simple font.
    /// </summary>
    public record PdfTextCharacter(String Text, Double Width, Boolean IsSingleByteSpace);
}
