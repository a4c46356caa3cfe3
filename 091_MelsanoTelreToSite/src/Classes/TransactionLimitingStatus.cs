/*
 * Transaction limit check result, numerically ordered Ok < Warn < Block.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum TransactionLimitingStatus
    {
        Ok = 1,
        Warn = 2,
        Block = 3
    }
}
