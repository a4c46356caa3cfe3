using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.WorkingFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Melsano.Signer.Site.Business;

public class DocxService
{
    /// <summary>
    /// A key is a brace pair around letters, digits, '-', '_' and accented Latin letters, skipping
    /// the multiplication and division signs. An empty "{}" also matches and yields an empty key.
    /// </summary>
    private static readonly Regex KeyRegex = new("{[a-zA-Z0-9\\-_\u00C0-\u00D6\u00D8-\u00F6\u00F8-\u017F]*}");
    private readonly ExceptionBuilder exception;

    public DocxService(ExceptionBuilder exception) => this.exception = exception;

    public HashSet<string> ReadFieldKeys(Stream file)
    {
        using var wordDocument = openDocx(file, false);
        var textElements = getBody(wordDocument).Descendants<Paragraph>();
        var keys = new HashSet<string>();
        foreach (var textElement in textElements)
        {
            // The paragraph's joined text is used, so a key split across several runs is still
            // found.
            var text = getVisibleText(textElement);
            keys.UnionWith(KeyRegex.Matches(text).Cast<Match>().Select(m => {
                    var tKey = m.Value;
                    // The braces are stripped, so "{Name}" gives "Name".
                    return tKey[1..^1];
                }).ToHashSet());
        }
        return keys;
    }

    // the returned memory stream should be disposed
    public MemoryStream ReplaceKeysWithValues(MemoryStream file, Dictionary<string, string> valuesDictionary)
    {
        // Work happens on a pooled copy and the input's position is reset to 0, so the caller's
        // stream stays unmodified and reusable.
        var stream = PooledStreamManager.GetStream();
        file.CopyTo(stream);
        file.Position = 0;
        stream.Position = 0;

        var wordDocument = openDocx(stream, isEditable: true);

        var textElements = getBody(wordDocument).Descendants<Paragraph>();
        foreach (var textElement in textElements)
            replaceParagraphKeysWithValues(textElement, valuesDictionary);

        wordDocument.Save();
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// Package and format errors surface as an InvalidParameterFileInvalid API error.
    /// </summary>
    private WordprocessingDocument openDocx(Stream file, bool isEditable)
    {
        try {
            return WordprocessingDocument.Open(file, isEditable);
        }
        catch (Exception e) when (
            e is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException
            or FileFormatException
            or System.IO.InvalidDataException) {
            throw exception.Api(ErrorCodes.InvalidParameterFileInvalid);
        }
    }

    private Body getBody(WordprocessingDocument wordDocument)
    {
        Body? body = null;
        try {
            body = wordDocument.MainDocumentPart?.Document?.Body;
        }
        catch (XmlException) {
            throw exception.Api(ErrorCodes.InvalidParameterFileInvalid);
        }
        // A missing or empty body is reported as an invalid file too.
        if (body == null || !body.HasChildren)
            throw exception.Api(ErrorCodes.InvalidParameterFileInvalid);
        return body;
    }

    /// <summary>
    /// offset is the post-replacement length of the earlier Text nodes, so offset + s indexes the
    /// paragraph text. The key is read from the joined text up to the next '}', which also catches
    /// split fields. Example: nodes "Hi {Na" and "me} there" with Name=Ann. The first node becomes
    /// "Hi Ann" with continueDelete set, and the second becomes " there".
    /// </summary>
    private static void replaceParagraphKeysWithValues(Paragraph paragraph, Dictionary<string, string> valuesDictionary)
    {
        int offset = 0;
        // control if a data field ended in the last node (and has to start on the next one)
        bool continueDelete = false;
        foreach (var t in paragraph.Descendants<Text>().ToList())
        {
            int s = -1; // start position
            int e = -1; // end position
            string text = t.Text;
            // Caps the scan at 1000 passes per Text node.
            int timeOut = 0;
            do
            {
                timeOut++;
                if (continueDelete)
                {
                    e = text.IndexOf('}');
                    if (e == -1)
                    {
                        text = string.Empty;
                        t.Text = text;
                        // A node holding only the middle of a field is removed entirely.
                        t.Remove();
                        break;
                    }
                    text = text.Substring(Math.Min(e + 1, text.Length));
                    t.Text = text;
                    t.Space = SpaceProcessingModeValues.Preserve;
                    continueDelete = false;
                }

                // if reached text end
                if (s + 1 >= text.Length)
                    break;

                // find a valid field start
                s = text.IndexOf('{', s + 1);
                if (s == -1)
                    break;

                // find a valid field end
                int pos = offset + s;
                // Re-read every pass because earlier replacements change the paragraph text, and
                // positions must match it.
                string fieldSample = getVisibleText(paragraph);
                int es = fieldSample.IndexOf('}', pos);
                if (es == -1)
                    break;

                // get field content
                string key = fieldSample[(pos + 1)..es];

                // find field value from values dictionary
                var found = valuesDictionary.TryGetValue(key, out string? value);
                // Unknown keys are left in place and the search resumes after their '{'.
                if (found)
                {
                    // if the field was divided on several nodes, some fields
                    // will not have a closing '}'. This will cause our
                    // text.IndexOf('}', s+1) to fail, we will need to iterate
                    // until we find one, removing all the characters until then.
                    e = es - offset;
                    // if the field is contained only on the current node, we
                    // should not delete it on the next one
                    continueDelete = text.Length <= e;
                    // replace field (or part of it) with value
                    // taking the brackets off
                    value = value.RemoveBrackets() ?? string.Empty;
                    text = text[..s] + value + text[Math.Min(e + 1, text.Length)..];
                    t.Text = text;
                    // Preserve keeps Word from dropping leading or trailing spaces around the
                    // inserted value.
                    t.Space = SpaceProcessingModeValues.Preserve;
                    // Jump to the value content end
                    s += (value.Length - 1);
                }
            } while (s >= -1 && !continueDelete && timeOut < 1000);

            // Uses the replaced length so offset matches the re-read paragraph text.
            offset += text.Length;
        }
    }

    private static string getVisibleText(Paragraph paragraph) =>
        String.Concat(paragraph.Descendants<Text>().Select(t => t.Text));
}
