/*
 * Defines document report rows whose base fields are all strings; rows for documents with flows
 * add an integer signature count and text for signers, approvers and observers.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
	public interface IDocumentReportRow
	{
		string Id { get; set; }
		string Name { get; set; }
		string Status { get; set; }
		string CreationDate { get; set; }
		string UpdateDate { get; set; }
		string CreatedBy { get; set; }
		string CreatorEmailAddress { get; set; }
		string CreatorIdentifier { get; set; }
		string Organization { get; set; }
	}

    public interface IDocumentWithFlowReportRow : IDocumentReportRow
    {
        int SignaturesCount { get; set; }
		string Signers { get; set; }
		string Approvers { get; set; }
        string Observers { get; set; }
	}
}
