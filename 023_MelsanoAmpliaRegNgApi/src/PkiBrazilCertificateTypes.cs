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
        PessoaJuridica = 2
    }
}
