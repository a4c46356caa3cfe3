/*
 * Implements the client interface by passing calls to the local proxy service and session
 * repository. It exposes session start, rebuild from code, data lookup and update, but no token
 * exchange.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.Core;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Core;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy;

/// <summary>
/// ITelrivikClient backed by the local proxy service instead of calls to the remote service.
/// </summary>
internal class TelrivikLocalProxyClient : ITelrivikClient 
{
    
    private readonly TelrivikLocalProxyService telrivikService; 
    private readonly SessionDataRepository sessionDataRepository;
    private readonly SessionProvider sessionProvider;

    public TelrivikLocalProxyClient(
        TelrivikLocalProxyService telrivikService,
        SessionDataRepository sessionDataRepository,
        SessionProvider sessionProvider)
    {
        this.telrivikService = telrivikService;
        this.sessionDataRepository = sessionDataRepository;
        this.sessionProvider = sessionProvider;
    }
    
    public async Task<TelrivikSession> StartSessionAsync(TelrivikSessionData data)
    {
        return await telrivikService.StartSessionAsync(data);
    }

    public TelrivikSession BuildSessionFromCode(string code) => telrivikService.BuildSessionFromCode(code);

    /// <summary>
    /// Reads the repository directly rather than through the service. The result is the same,
    /// because the service's lookup only forwards to the repository.
    /// </summary>
    public async Task<TelrivikSessionData> GetSessionDataAsync(string code)
        => await sessionDataRepository.GetSessionDataAsync(code);

    /// <summary>
    /// Uses the service's single-argument update, which stores the data and returns it reread by
    /// its code.
    /// </summary>
    public async Task<TelrivikSessionData> UpdateSessionAsync(TelrivikSessionData data)
    {
        return await telrivikService.UpdateSessionDataAsync(data);
    }
}
