using Melsano.Signer.Api.DocumentMark;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// The fields a PDF form template asks for: its text fields and {variables} (by the name the
/// data uses: the field's tooltip, else its name) and its signature fields with their marks.
/// </summary>
public class PdfTemplateFields
{
    /// <summary>
    /// The names under which values are given (the CSV columns of the template).
    /// </summary>
    public HashSet<string> TextFields { get; set; } = new();

    /// <summary>
    /// Field name to tooltip, for the fields that carry one (filling looks values up by tooltip).
    /// </summary>
    public Dictionary<string, string> Tooltips { get; set; } = new();

    /// <summary>
    /// The signature marks by the tooltip (else name) of their field: the identifier of the
    /// participant who signs there.
    /// </summary>
    public Dictionary<string, PrePositionedDocumentMarkModel> SignatureFields { get; set; } = new();

    public void AddTextField(string fieldName, string tooltip)
    {
        TextFields.Add(tooltip ?? fieldName);
        if (tooltip != null)
            Tooltips[fieldName] = tooltip;
    }

    public void AddSignatureField(string fieldName, string tooltip, PrePositionedDocumentMarkModel mark)
    {
        SignatureFields[tooltip ?? fieldName] = mark;
    }
}
