/*
 * Finds placeholder keys written in curly braces in a Word document's paragraphs and fills them
 * with supplied values. ReadFieldKeys scans each paragraph's whole text with a shared pattern and
 * returns the distinct names it finds. ReplaceKeysWithValues works on a writable copy of the input
 * stream and hands each paragraph to replaceParagraphKeysWithValues. That method edits the
 * paragraph's Text elements in place, because one key such as {name} can be split across several
 * runs. The edited copy is saved and returned positioned at its start.
 */
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Business
{
    public class DocxService
    {

        private readonly ExceptionBuilder exception;
        /// <summary>
        /// Matches a brace pair around zero or more letters, digits, hyphens, underscores and
        /// accented Latin letters, so "{}" also matches and yields an empty key; braces around
        /// spaces or other punctuation do not match.
        /// </summary>
        private static readonly Regex KeyRegex = new Regex(@"{[a-zA-Z0-9\-_\u00C0-\u00D6\u00D8-\u00F6\u00F8-\u017F]*}");
        
        public DocxService(ExceptionBuilder exception)
        {
            this.exception = exception;
        }

        public HashSet<string> ReadFieldKeys(Stream file)
        {
            using var wordprocessingDocument = WordprocessingDocument.Open(file, false);
            var paragraphs = wordprocessingDocument?.MainDocumentPart?.Document?.Descendants<Paragraph>() ??
                             throw exception.Api(ErrorCodes.BAD_DOCX_FILE);

            var keys = new HashSet<string>();
            foreach (var paragraph in paragraphs)
            {
                // InnerText joins all runs of the paragraph, so a key split across runs is still
                // found whole.
                var fullParagraphText = paragraph.InnerText;
                keys.UnionWith(KeyRegex
                    .Matches(fullParagraphText)
                    .Cast<Match>()
                    .Select(m =>
                    {
                        string value = m.Value;
                        // Drops the opening and closing brace, so "{nome}" becomes "nome".
                        return value.Substring(1, value.Length - 1 - 1);
                    })
                    .ToHashSet());
            }

            return keys;
        }
        
        public MemoryStream ReplaceKeysWithValues(MemoryStream file, Dictionary<string, string> valuesDictionary)
        {
            //Copiar file stream para ter acesso a esciritura.full control
            MemoryStream openedMemoryStream = new MemoryStream();
            // Copies from the input's current position into a new expandable stream that Open can
            // edit in place; the input is then rewound so the caller can read it again.
            file.CopyTo(openedMemoryStream);
            file.Position = 0;
            openedMemoryStream.Position = 0;

            WordprocessingDocument? wordprocessingDocument = WordprocessingDocument.Open(openedMemoryStream, true);
            var paragraphs = wordprocessingDocument?.MainDocumentPart?.Document?.Descendants<Paragraph>() ??
                             throw exception.Api(ErrorCodes.BAD_DOCX_FILE);
            foreach (var paragraph in paragraphs)
            {
                replaceParagraphKeysWithValues(paragraph, valuesDictionary);
            }
            // Save writes the edited parts back into openedMemoryStream, and the caller owns the
            // returned stream.
            wordprocessingDocument.Save();
            openedMemoryStream.Position = 0;
            return openedMemoryStream;
        }

        private static void replaceParagraphKeysWithValues(Paragraph paragraph, Dictionary<string, string> valuesDictionary)
        {
            // offset is the paragraph-wide index where the current Text element starts, summed
            // from the already edited lengths of earlier elements; fieldCut stays true while the
            // rest of a replaced key still has to be deleted from the following elements.
            var offset = 0;
            var fieldCut = false;
            // Elements can be removed inside the loop, so the live Descendants sequence is copied
            // to a list first.
            foreach (var text in paragraph.Descendants<Text>().ToList())
            {
                var start = -1;
                var end = -1;
                var paragraphText = text.Text;
                var loopSafeguard = 0;
                do
                {
                    loopSafeguard++;
                    // Finishes a key that was cut at the previous element: the text up to and
                    // including '}' is dropped, or the whole element is removed if the brace lies
                    // further on.
                    if (fieldCut)
                    {
                        end = paragraphText.IndexOf('}');
                        if (end == -1)
                        {
                            paragraphText = string.Empty;
                            text.Text = paragraphText;
                            text.Remove();
                            break;
                        }
                    
                        paragraphText = paragraphText.Substring(Math.Min(end + 1, paragraphText.Length), paragraphText.Length - Math.Min(end + 1, paragraphText.Length));
                        text.Text = paragraphText;
                        text.Space = SpaceProcessingModeValues.Preserve;
                        fieldCut = false;
                    }
                    
                    if (start + 1 >= paragraphText.Length)
                        break;
                
                    start = paragraphText.IndexOf('{', start + 1);
                    if (start == -1)
                    {
                        break;
                    }

                    int startIndexInParagraph = offset + start;
                    string pText = paragraph.InnerText;
                    // The closing brace is searched in the whole paragraph text, which already
                    // holds earlier replacements, so this index and offset use the same positions.
                    int endIndexInParagraph = pText.IndexOf('}', startIndexInParagraph);
                    if(endIndexInParagraph == -1)
                        break;

                    string fieldName = pText.Substring(startIndexInParagraph + 1, endIndexInParagraph - (startIndexInParagraph + 1));
                    // Unknown keys stay as written, and the next search starts one character after
                    // this '{'.
                    if (valuesDictionary.TryGetValue(fieldName, out var value) == false) 
                        continue;
                    
                    end = endIndexInParagraph - offset; //End index no texto atual
                    // Example: with elements "Hi {na" and "me}!" and name→Ana, start is 3 and the
                    // closing brace is at 8. Length 6 ≤ 8, so this element becomes "Hi Ana" and
                    // offset becomes 6. The next element then loses "me}", which leaves "!".
                    fieldCut = paragraphText.Length <= end; //FieldCut é true quando o campo não cabe inteiro no texto atual
                    value = value.RemoveBrackets() ?? string.Empty;
                    paragraphText = paragraphText.Substring(0, start) +
                               value +
                                    paragraphText.Substring(Math.Min(end + 1, paragraphText.Length),
                                                     paragraphText.Length - Math.Min(end + 1, paragraphText.Length));
                    text.Text = paragraphText;
                    text.Space = SpaceProcessingModeValues.Preserve;
                    // Makes the next search begin just after the inserted value, so braces inside
                    // a value are not read as keys; loopSafeguard caps each element at 1000
                    // passes.
                    start += value.Length - 1;
                    
                } while (start >= -1 && fieldCut == false && loopSafeguard < 1000);

                offset += paragraphText.Length;
            }
        }
    }
}
