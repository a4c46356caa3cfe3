namespace Melsano.Pki.BrazilTrustServices
{
    /// <summary>
    /// Represents a document type.
    /// </summary>
    public enum DocumentType
    {
        /// <summary>
        /// CPF (identification DocumentType for taxpayers individuals).
        /// </summary>
        CPF,

        /// <summary>
        /// CNPJ (identification DocumentType for corporations).
        /// </summary>
        CNPJ,

        /// <summary>
        /// CI (national ID card).
        /// </summary>
        CI,

        /// <summary>
        /// Passport.
        /// </summary>
        PAS,

        /// <summary>
        /// RUC (national ID card of foreigners).
        /// </summary>
        RUC
    }
}
