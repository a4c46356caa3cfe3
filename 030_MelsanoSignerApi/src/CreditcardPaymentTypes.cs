namespace Melsano.Signer.Api
{
    /// <summary>
    /// How to receive credit card data for payment.
    /// </summary>
    public enum CreditcardPaymentTypes
    {
        /// <summary>
        /// An existing tokenized credit card stored in the company.
        /// </summary>
        ExistingCreditcard,
        /// <summary>
        /// A credit card in tokenized format.
        /// </summary>
        TokenCreditcard,
        /// <summary>
        /// A new, full credit card data.
        /// </summary>
        NewCreditcard,
        // Members the site uses that this version lacked (appended).
        Existing,
        New,
        Token
    }
}
