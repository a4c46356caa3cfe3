/*
 * Enumerates three credit card payment kinds, numbered 0 to 2 by default.
 */
namespace Melsano.Signer.Api
{
    public enum CreditcardPaymentTypes
    {
        ExistingCreditcard,
        TokenCreditcard,
        NewCreditcard
    }
}
