/*
 * Declares an async API key check that returns an optional key id and an authorized flag.
 */
using System;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Authentication
{
    internal interface IExpiryReportingApiKeyValidator
    {
        Task<(Guid? keyId, bool authorized)> ValidateReportingExpiryAsync(string apiKey);
    }
}
