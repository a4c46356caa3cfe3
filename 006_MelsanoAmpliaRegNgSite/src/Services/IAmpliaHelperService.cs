/*
 * Resolves a nullable Amplia CA id per authority and an IDN by CPF.
 */
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public interface IAmpliaHelperService
    {
        Guid? GetAmpliaCaId(CertificationAuthority certificationAuthority);

        Task<string> GetIdnAsync(string cpf);
    }
}
