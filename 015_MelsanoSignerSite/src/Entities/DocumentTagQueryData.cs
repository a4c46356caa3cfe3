namespace Melsano.Signer.Site.Entities;

/// <summary>
/// One tag of a document filter: a value, and a label when FilterByLabel is set.
/// </summary>
public class DocumentTagQueryData
{
	public bool FilterByLabel { get; set; }

	public string Label { get; set; }

	public string Value { get; set; }
}
