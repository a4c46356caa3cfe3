/*
 * Issuance deep-link request carrying an order number and two issue secrets, none marked required,
 * on top of the inherited MobileOS.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.DeepLinks
{
    public class IssueDeepLinkRequest : DeepLinkRequest
    {
        public string OrderNumber { get; set; }
        public string IssueSecret1 { get; set; }
        public string IssueSecret2 { get; set; }
    }
}
