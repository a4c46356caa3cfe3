/*
 * Document status filters, mixing combined states such as PendingOrRefused with single states.
 */
namespace Melsano.Signer.Api
{
    public enum DocumentFilterStatus
    {
        PendingOrRefused,
        Concluded,
        CanceledOrExpired,
        Pending,
        Refused,
        Canceled,
        Expired
    }
}
