/*
 * Pairs an account address string with its balance, held as a BigInteger so values beyond the
 * range of long still fit.
 */
using System.Numerics;

namespace Melsano.BStamper.Api.Transactions
{
    public class AccountBalanceModel
    {
        public BigInteger Balance { get; set; }
        public string? AccountAddress { get; set; }
    }
}
