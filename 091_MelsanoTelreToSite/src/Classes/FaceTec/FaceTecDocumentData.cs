using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.FaceTec;

/// <summary>
/// The document data FaceTec returns for an ID scan (kept as JSON with the attempt): the template
/// the document matched and the scanned values in groups ("idInfo", "userInfo"...).
/// </summary>
public class FaceTecDocumentData
{
    public FaceTecDocumentTemplateInfo? TemplateInfo { get; set; }
    public FaceTecScannedValuesModel? ScannedValues { get; set; }
}

public class FaceTecDocumentTemplateInfo
{
    public string? TemplateName { get; set; }
    public string? TemplateType { get; set; }
    public string? DocumentCountry { get; set; }
}

public class FaceTecScannedValuesModel
{
    public List<FaceTecScannedValuesGroupModel>? Groups { get; set; }
}

public class FaceTecScannedValuesGroupModel
{
    public string? GroupKey { get; set; }
    public List<FaceTecScannedValuesGroupFieldModel> Fields { get; set; } = new();
}

/// <summary>
/// One scanned value; for dates UiFieldType holds the date format (as "dd/mm/yyyy").
/// </summary>
public class FaceTecScannedValuesGroupFieldModel
{
    public string? FieldKey { get; set; }
    public string? Value { get; set; }
    public string? UiFieldType { get; set; }
}
