using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Numbered from 1, so default 0 names neither PF nor PJ.
    /// </summary>
    public enum PkiBrazilCertificateTypes
    {
        /// <summary>
        /// Pessoa física
        /// </summary>
        [Code("PF")]
        PessoaFisica = 1,
        /// <summary>
        /// Pessoa jurídica
        /// </summary>
        [Code("PJ")]
        PessoaJuridica = 2,
        // Members the site (006) uses.
        [Code("A3")] A3 = 3,
        [Code("CO")] Company = 4,
        [Code("EN")] Enterprise = 5,
        [Code("OV")] OrganizationValidated = 6,
        [Code("PV")] PersonValidated = 7,
        [Code("PE")] Personal = 8,
    }
}
