/*
 * Generates a random client secret, stores it for the application through the OpenIddict
 * application manager, and returns the plain secret in the response.
 */
using System.Security.Cryptography;
using Melsano.Psc.Api.PscApplication;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.Psc.Site.Business;

public class PscApplicationService(OpenIddict.Core.OpenIddictApplicationManager<PscApplication> applicationManager)
{
    public async Task<GeneratePscApplicationNewSecretResponse> GenerateNewSecretAsync(PscApplication pscApplication)
    {
        var secret = Utils.GetRandomBase64String(32);

        await applicationManager.UpdateAsync(pscApplication, secret);

        return new GeneratePscApplicationNewSecretResponse { Secret = secret };
    }
}
