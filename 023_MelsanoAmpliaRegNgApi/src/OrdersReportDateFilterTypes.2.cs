/*
 * Date fields an orders report can filter on, valued 1 to 6.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrdersReportDateFilterTypes
    {
        ValidationDate = 1,
        ConfirmationDate,
        RevocationDate,
        IssueDate,
        ExpirationDate,
        ApprovalDate
    }
}
