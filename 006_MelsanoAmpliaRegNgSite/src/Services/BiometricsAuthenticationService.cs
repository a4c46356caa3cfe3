/*
 * Resolves the registration agent behind an optional biometric token sent in the Biometric-Token
 * header. The token is unprotected with a data-protection protector for its purpose, deserialized,
 * checked for expiry against the injected clock, and its agent id looked up. A missing or empty
 * header gives null. An expired token, or an agent that cannot authenticate, raises ApiException.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;

using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;

using System.Linq;
using System.Threading.Tasks;
using Melsano.Abstractions;

using ApiErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;

namespace Melsano.AmpliaRegNg.Site.Services;

public class BiometricsAuthenticationService
{
    private readonly IDataProtectionProvider dataProtectionProvider;
    private readonly ITimeProvider timeProvider;
    private readonly RegistrationAgentRepository registrationAgentRepository;

    public BiometricsAuthenticationService(
        IDataProtectionProvider dataProtectionProvider,
        ITimeProvider timeProvider,
        RegistrationAgentRepository registrationAgentRepository)
    {
        this.dataProtectionProvider = dataProtectionProvider;
        this.timeProvider = timeProvider;
        this.registrationAgentRepository = registrationAgentRepository;
    }

    public async Task<RegistrationAgent> GetRegistrationAgentByTokenAsync(HttpContext context)
    {
        if (context.Request.Headers.TryGetValue("Biometric-Token", out var tokenHeader)
            && tokenHeader.Any())
        {
            var protector = dataProtectionProvider.CreateProtector(DataProtectionPurposes.BiometricAuthenticationTokenProtection);
            // Only the first header value is used; UnprotectExternal is given the not-found error
            // code and message for a token it cannot read.
            var unprotectedToken = protector
                .UnprotectExternal(tokenHeader.First(), ApiErrorCodes.BiometricAuthenticationTokenNotFound, "Invalid biometric token");

            var biometricToken = BiometricToken.Deserialize(unprotectedToken);
            // A token whose ExpiresOn equals Now still passes; only strictly earlier times count
            // as expired.
            if (biometricToken.ExpiresOn < timeProvider.Now)
            {
                throw new ApiException(ApiErrorCodes.BiometricAuthenticationTokenExpired, "Biometric token is expired");
            }

            var registrationAgent = await registrationAgentRepository.SelectByIdAsync(biometricToken.RegistrationAgentId);
            if (!registrationAgent.CanAuthenticate)
            {
                throw new ApiException(ApiErrorCodes.BiometricAuthenticationRegistrationAgentNoAccess, "Registration agent access is not enabled");
            }

            return registrationAgent;
        }
        return null;
    }
}
