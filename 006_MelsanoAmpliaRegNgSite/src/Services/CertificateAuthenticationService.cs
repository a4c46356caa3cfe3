/*
 * Resolves the registration agent for a request from a protected token sent in the
 * Certificate-Token header. The header value is unprotected with a purpose-bound protector,
 * deserialized into a CertificateToken, checked against the current time from ITimeProvider, and
 * then the referenced agent is loaded from the repository and must allow authentication. A missing
 * or empty header yields null. An expired token or a disabled agent raises an ApiException, and an
 * error code and message for an invalid token are handed to UnprotectExternal.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services
{
    /// <summary>
    /// Serviço de autenticação para Agentes de Registro
    /// </summary>
    public class CertificateAuthenticationService
    {
        public CertificateAuthenticationService(
            IDataProtectionProvider dataProtectionProvider,
            ITimeProvider timeProvider,
            RegistrationAgentRepository registrationAgentRepository
        )
        {
            this.dataProtectionProvider = dataProtectionProvider;
            this.timeProvider = timeProvider;
            this.registrationAgentRepository = registrationAgentRepository;
        }

        private IDataProtectionProvider dataProtectionProvider;
        private ITimeProvider timeProvider;
        private RegistrationAgentRepository registrationAgentRepository;

        /// <summary>
        /// Retorna o agente de registro a partir do token de certificado
        /// </summary>
        /// <param name="context">Contexto HTTP</param>
        /// <returns>Agente de registro ou null</returns>
        public async Task<RegistrationAgent> GetRegistrationAgentByTokenAsync(HttpContext context)
        {
            // A request without the header, or with the header present but holding no values,
            // counts as unauthenticated and gets null instead of an error.
            if (!context.Request.Headers.TryGetValue("Certificate-Token", out var values) || !values.Any())
            {
                return null;
            }

            // The purpose string must match the one used when the token was issued, since data
            // protection keys payloads per purpose; only the first header value is read.
            var dataProtector = this.dataProtectionProvider.CreateProtector(DataProtectionPurposes.CertificateAuthenticationTokenProtection);

            var rawToken = dataProtector.UnprotectExternal(values.First(),
                ErrorCodes.EXTERNAL_SERVICE_INVALID_TOKEN, "Invalid certificate token");

            var certificateToken = CertificateToken.Deserialize(rawToken);

            // The comparison is strictly less-than, so a token whose ExpiresOn equals Now is still
            // accepted.
            if (certificateToken.ExpiresOn < this.timeProvider.Now)
            {
                throw new ApiException(ErrorCodes.EXTERNAL_SERVICE_EXPIRED_TOKEN, "Certificate token is expired");
            }

            // The repository is queried only after the token has passed the expiry check.
            var registrationAgent = await this.registrationAgentRepository.SelectByIdAsync(certificateToken.RegistrationAgentId);

            // A valid, unexpired token is still rejected when the agent's CanAuthenticate flag is
            // off.
            if (!registrationAgent.CanAuthenticate)
            {
                throw new ApiException(ErrorCodes.REGISTRATION_AGENT_CANNOT_AUTHENTICATE,
                    "Registration agent access is not enabled");
            }

            return registrationAgent;
        }
    }
}
