/*
 * An instance document row with one extra column for the conclusion date.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class InstanceConcludedDocumentsRowModel : InstanceDocumentsRowModel
    {
        public string ConclusionDate { get; set; }

    }
}
