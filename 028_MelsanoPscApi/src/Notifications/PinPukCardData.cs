/*
 * Content for a PIN and PUK card: formatted order number, Pin, Puk and IssueSecret1.
 */
namespace Melsano.Psc.Api.Notifications
{
    public class PinPukCardData
    {
        public string FormattedOrderNumber { get; set; }
        public string Pin { get; set; }
        public string Puk { get; set; }
        public string IssueSecret1 { get; set; }
    }
}
