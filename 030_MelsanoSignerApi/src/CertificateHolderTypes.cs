using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Type of person.
    /// </summary>
    public enum CertificateHolderTypes
    {
        /// <summary>
        /// Natural person (CPF).
        /// </summary>
        [Code("INDV")]
        Individual,

        /// <summary>
        /// Legal person (CNPJ).
        /// </summary>
        [Code("COMP")]
        Company,
        // Members the site uses that this version lacked (appended).
        Pj
    }
}
