/*
 * Groups an order's issue status, chosen IssueOptions, QR code image bytes and issue link.
 */
namespace Melsano.AmpliaReg.Api.Order
{
    public class OrderIssueModel
    {
        public OrderIssueStatus Status { get; set; }
        public IssueOptions IssueOptions { get; set; }
        public byte[] QRCodeImageData { get; set; }
        public string IssueLink { get; set; }
    }
}
