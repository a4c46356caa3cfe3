/*
 * Certificate holder kinds with codes PF and PJ, valued 1 and 2.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum PkiBrazilCertificateTypes
    {
        [Melsano.DataAnnotations.Code("PF")]
        PessoaFisica = 1,
        [Melsano.DataAnnotations.Code("PJ")]
        PessoaJuridica
    }
}
