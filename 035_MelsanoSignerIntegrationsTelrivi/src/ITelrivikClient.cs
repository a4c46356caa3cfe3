/*
 * Declares the client contract: start a session from data, build one from a code synchronously,
 * and fetch or update session data asynchronously.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using System.Threading.Tasks;

namespace Melsano.Signer.Integrations.Telrivik.Abstractions
{
    public interface ITelrivikClient
    {
        Task<TelrivikSession> StartSessionAsync(TelrivikSessionData data);
        TelrivikSession BuildSessionFromCode(string code);
        Task<TelrivikSessionData> GetSessionDataAsync(string code);
        Task<TelrivikSessionData> UpdateSessionAsync(TelrivikSessionData data);
    }
}
