/*
 * Holds four text values (name, identifier, status and title) for one flow action in a report.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class FlowActionInformationsModel
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Status { get; set; }
        public string Title { get; set; }
    }
}
