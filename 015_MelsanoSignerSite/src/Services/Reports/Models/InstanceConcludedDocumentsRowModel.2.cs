/*
 * Instance documents report row extended with the document's conclusion date.
 */
namespace Melsano.Signer.Site.Services.Reports.Models;

public class InstanceConcludedDocumentsRowModel:InstanceDocumentsRowModel
{
    public string ConclusionDate { get; set; }
}
