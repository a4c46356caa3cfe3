/*
 * Handles signing sessions on the local side. Starting a session builds a session object through
 * SessionProvider and saves its data through SessionDataRepository. A token request is checked
 * against the configured client credentials before the session is rebuilt from its code and an
 * access token is produced. An update attaches the signed file to each document, stores the data
 * and reads it back by code.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.Configuration;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Core;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Models;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Integrations.Telrivik.Core;

public class TelrivikLocalProxyService 
{
    private readonly SessionProvider sessionProvider;
    private readonly SessionDataRepository sessionDataRepository;
    private readonly TelrivikLocalProxyConfiguration proxyConfig;

    public TelrivikLocalProxyService(    
        IOptions<TelrivikLocalProxyConfiguration> proxyConfig, 
        SessionProvider sessionProvider, 
        SessionDataRepository sessionDataRepository)
    {
        this.proxyConfig = proxyConfig.Value;
        this.sessionProvider = sessionProvider;
        this.sessionDataRepository = sessionDataRepository;
    }

    public async Task<TelrivikSession> StartSessionAsync(TelrivikSessionData sessionData)
    {
        // The session is built before its data is saved, so if saving throws, the caller never
        // receives the session.
        var session = sessionProvider.GenerateSession(sessionData);
        await sessionDataRepository.StoreSessionDataAsync(sessionData);
        return session;
    }

    public async Task<(string accessToken, int expiresIn)> ValidateAndGenerateTokenAsync(
        GetTokenRequest request)
    {
        var authCfg = proxyConfig.GetAuthConfiguration();
        var (clientId, clientSecret) = authCfg;
        
        // A credential mismatch is not thrown as an error: it returns a null token with zero
        // expiry, so callers must check for null.
        if (request.ClientId != clientId || request.ClientSecret != clientSecret) 
            return (null, 0);
        
        var session = sessionProvider.BuildFromCode(request.Code);
        return await sessionProvider.GetAccessTokenAsync(session); 
    }

    public TelrivikSession BuildSessionFromCode(string code) => sessionProvider.BuildFromCode(code);

    public async Task<TelrivikSessionData> GetSessionDataAsync(string code)
    {
        return await sessionDataRepository.GetSessionDataAsync(code);
    }

    public async Task<TelrivikSessionData> UpdateSessionDataAsync(
        TelrivikSessionData sessionData,
        UpdateTransactionRequest request)
    {
        // Each document must have a signed entry whose RefId equals its Id, and the first match
        // wins. Extra entries are ignored. The first document with no match throws
        // KeyNotFoundException. Any documents already updated in memory at that point are left
        // changed but not stored.
        sessionData.Documents.ForEach(document =>
        {
            var match = request.SignedDocuments.FirstOrDefault(d => d.RefId == document.Id);
            if (match == null)
            {
                throw new KeyNotFoundException($"Document with ID {document.Id} not found in the update request."); 
            }
            document.SignedFile = TelrivikFile.FromBase64(match.DataBase64);
        });
        
        return await UpdateSessionDataAsync(sessionData);
    }
    
    public async Task<TelrivikSessionData> UpdateSessionDataAsync(TelrivikSessionData sessionData)
    {
        await sessionDataRepository.StoreSessionDataAsync(sessionData);
        // The result is read back by Code after storing, not the passed object, so the caller sees
        // what the repository actually kept.
        return await sessionDataRepository.GetSessionDataAsync(sessionData.Code);
    }
}
