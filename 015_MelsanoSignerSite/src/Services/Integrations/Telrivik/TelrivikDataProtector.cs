/*
 * Encrypts and decrypts Telrivik strings with ASP.NET Core Data Protection, returning the
 * synchronous results as completed tasks to fit the async interface.
 */
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure;
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.Signer.Site.Services.Integrations.Telrivik
{
    public class TelrivikDataProtector : ITelrivikDataProtector
    {
        private readonly IDataProtector dp;

        public TelrivikDataProtector(IDataProtectionProvider dpp)
        {
            // The "Telrivik" purpose isolates these payloads, so only a protector created with the
            // same purpose can unprotect them.
            dp = dpp.CreateProtector("Telrivik");
        }

        public Task<string> ProtectAsync(string data)
        {
            return Task.FromResult(dp.Protect(data));
        }

        public Task<string> UnprotectAsync(string protectedData)
        {
            return Task.FromResult(dp.Unprotect(protectedData));
        }
    }
}
