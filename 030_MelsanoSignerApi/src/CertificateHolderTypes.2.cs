using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// What are the certificates holders?
    /// </summary>
    public enum CertificateHolderTypes
    {
        /// <summary>
        /// The certificate is for an individual. 
        /// </summary>
        [Code("INDV")]
        Individual,
        /// <summary>
        /// The certificate is for a company.
        /// </summary>
        [Code("COMP")] 
        Company
    }
}
