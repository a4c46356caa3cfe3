using Melsano.Abstractions;
using Melsano.Amplia.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Psc.Site.Services;

/// <summary>
/// Server-side state of a multi-step flow. The client holds only the session id; the state
/// (with the Amplia session serialized in it) is a JSON blob in the flow's folder.
/// </summary>
public abstract class SessionData
{
    public Guid Id { get; set; }
    public DateTimeOffset ExpiresOn { get; set; }
}

/// <summary>
/// Keeps session data in blob storage for a fixed lifetime. An unknown or malformed id is an
/// invalid ticket; an expired one is deleted and reported as expired.
/// </summary>
public abstract class SessionService<TData> where TData : SessionData
{
    protected readonly BlobStorage BlobStorage;
    protected readonly ExceptionBuilder Exception;
    protected readonly ITimeProvider TimeProvider;
    private readonly BlobStorageFolders folder;

    protected SessionService(BlobStorage blobStorage, ExceptionBuilder exception, ITimeProvider timeProvider, BlobStorageFolders folder)
    {
        BlobStorage = blobStorage;
        Exception = exception;
        TimeProvider = timeProvider;
        this.folder = folder;
    }

    protected async Task<string> CreateSessionAsync(TData data, TimeSpan lifetime)
    {
        data.Id = Guid.NewGuid();
        data.ExpiresOn = TimeProvider.Now.Add(lifetime);
        await BlobStorage.PutJsonAsync(folder, data.Id, data);
        return data.Id.ToString();
    }

    protected Task SaveAsync(TData data) => BlobStorage.PutJsonAsync(folder, data.Id, data);

    protected async Task<TData> GetSessionAsync(string session)
    {
        if (!Guid.TryParse(session, out var id))
            throw Exception.Api(ErrorCodes.InvalidTicket);

        var data = await BlobStorage.GetJsonIfExistsAsync<TData>(folder, id) ?? throw Exception.Api(ErrorCodes.InvalidTicket);
        if (TimeProvider.Now > data.ExpiresOn)
        {
            await DeleteSessionDataAsync(data);
            throw Exception.Api(ErrorCodes.ExpiredTicket);
        }
        return data;
    }

    public Task DeleteSessionDataAsync(TData data) => BlobStorage.DeleteIfExistsAsync(folder, data.Id.ToString());

    protected static string Serialize(ApiSession session) => session?.Serialize();

    protected static TSession Deserialize<TSession>(string serialized) where TSession : ApiSession =>
        serialized != null ? ApiSession.Deserialize<TSession>(serialized) : null;
}

public class AccountRecoverySessionData : SessionData
{
    public string UserId { get; set; }
    /// <summary>
    /// The app-check subject of the device that verified the e-mail code, if any.
    /// </summary>
    public string AppCheckSubject { get; set; }
}

/// <summary>
/// A password recovery allowed by a verified e-mail code; only the same app instance may use it.
/// </summary>
public class AccountRecoverySessionService(BlobStorage blobStorage, ExceptionBuilder exception, ITimeProvider timeProvider, IOptions<LifetimesConfig> lifetimes)
    : SessionService<AccountRecoverySessionData>(blobStorage, exception, timeProvider, BlobStorageFolders.AccountRecoverySessions)
{
    public Task<string> CreateAsync(string userId, string appCheckSubject) =>
        CreateSessionAsync(new AccountRecoverySessionData { UserId = userId, AppCheckSubject = appCheckSubject }, lifetimes.Value.AccountRecoverySession);

    public async Task<AccountRecoverySessionData> GetAsync(string session, string appCheckSubject)
    {
        var data = await GetSessionAsync(session);
        if (data.AppCheckSubject != appCheckSubject)
            throw Exception.Api(ErrorCodes.InvalidTicket);
        return data;
    }
}

public class CertificateIssueSessionData : SessionData
{
    public string OrderNumber { get; set; }
    public string SubjectEmailAddress { get; set; }
    public string SerializedAmpliaSession { get; set; }
}

/// <summary>
/// A certificate issue in progress (start, key generation, completion) with its Amplia session.
/// </summary>
public class CertificateIssueSessionService(BlobStorage blobStorage, ExceptionBuilder exception, ITimeProvider timeProvider, IOptions<LifetimesConfig> lifetimes)
    : SessionService<CertificateIssueSessionData>(blobStorage, exception, timeProvider, BlobStorageFolders.CertificateIssueSessions)
{
    public Task<string> CreateAsync(ManagedCertificateIssueSession ampliaSession, string orderNumber, string subjectEmailAddress) =>
        CreateSessionAsync(new CertificateIssueSessionData
        {
            OrderNumber = orderNumber,
            SubjectEmailAddress = subjectEmailAddress,
            SerializedAmpliaSession = Serialize(ampliaSession)
        }, lifetimes.Value.CertificateIssueSession);

    public async Task<(CertificateIssueSessionData, ManagedCertificateIssueSession)> GetAsync(string session)
    {
        var data = await GetSessionAsync(session);
        return (data, Deserialize<ManagedCertificateIssueSession>(data.SerializedAmpliaSession));
    }

    /// <summary>
    /// Stores the Amplia session as it came back from the last step; returns it serialized.
    /// </summary>
    public async Task<string> UpdateAmpliaSessionAsync(CertificateIssueSessionData data, ManagedCertificateIssueSession ampliaSession)
    {
        data.SerializedAmpliaSession = Serialize(ampliaSession);
        await SaveAsync(data);
        return data.SerializedAmpliaSession;
    }

    /// <summary>
    /// True when the session exists, has not expired and was started for this e-mail address
    /// (a user signing up from an issue has the address confirmed by it).
    /// </summary>
    public async Task<bool> HasValidIssueSessionForEmailAsync(string session, string email)
    {
        if (string.IsNullOrEmpty(session) || !Guid.TryParse(session, out var id))
            return false;
        var data = await BlobStorage.GetJsonIfExistsAsync<CertificateIssueSessionData>(BlobStorageFolders.CertificateIssueSessions, id);
        return data != null
            && TimeProvider.Now <= data.ExpiresOn
            && string.Equals(data.SubjectEmailAddress, email, StringComparison.OrdinalIgnoreCase);
    }
}

public class SmsAuthenticationSessionData : SessionData
{
    public Guid ManagedCertificateId { get; set; }
    public Guid? DeviceId { get; set; }
    public string Subject { get; set; }
    public bool IsCodeVerified { get; set; }
    public string SerializedAmpliaSession { get; set; }
}

/// <summary>
/// An SMS authentication of a managed certificate: the code step, then the PIN/PUK step.
/// </summary>
public class SmsAuthenticationSessionService(BlobStorage blobStorage, ExceptionBuilder exception, ITimeProvider timeProvider, IOptions<LifetimesConfig> lifetimes)
    : SessionService<SmsAuthenticationSessionData>(blobStorage, exception, timeProvider, BlobStorageFolders.SmsAuthenticationSessions)
{
    public Task<string> CreateAsync(ManagedCertificateAuthenticationSession ampliaSession, Guid managedCertificateId, Guid? deviceId, string subject) =>
        CreateSessionAsync(new SmsAuthenticationSessionData
        {
            ManagedCertificateId = managedCertificateId,
            DeviceId = deviceId,
            Subject = subject,
            SerializedAmpliaSession = Serialize(ampliaSession)
        }, lifetimes.Value.SmsAuthenticationSession);

    /// <summary>
    /// The session must belong to this user and device; requireCodeVerified asks for the SMS
    /// code step to be done.
    /// </summary>
    public async Task<(SmsAuthenticationSessionData, ManagedCertificateAuthenticationSession)> GetAsync(string session, Guid? deviceId, string subject, bool requireCodeVerified)
    {
        var data = await GetSessionAsync(session);
        if (data.Subject != subject || data.DeviceId != deviceId || (requireCodeVerified && !data.IsCodeVerified))
            throw Exception.Api(ErrorCodes.InvalidTicket);
        return (data, Deserialize<ManagedCertificateAuthenticationSession>(data.SerializedAmpliaSession));
    }

    public Task UpdateWithCodeVerifiedAsync(SmsAuthenticationSessionData data, ManagedCertificateAuthenticationSession ampliaSession)
    {
        data.IsCodeVerified = true;
        data.SerializedAmpliaSession = Serialize(ampliaSession);
        return SaveAsync(data);
    }
}

public class CertificateAuthorizationSessionData : SessionData
{
    public string SerializedAmpliaSession { get; set; }
}

/// <summary>
/// The Amplia session a relying party's authorization signs with, until its code is exchanged.
/// </summary>
public class CertificateAuthorizationSessionService(BlobStorage blobStorage, ExceptionBuilder exception, ITimeProvider timeProvider, IOptions<LifetimesConfig> lifetimes)
    : SessionService<CertificateAuthorizationSessionData>(blobStorage, exception, timeProvider, BlobStorageFolders.CertificateAuthorizationSessions)
{
    public Task<string> CreateAsync(ManagedCertificateSession ampliaSession) =>
        CreateSessionAsync(new CertificateAuthorizationSessionData { SerializedAmpliaSession = Serialize(ampliaSession) }, lifetimes.Value.CertificateAuthorizationSession);

    public async Task<(CertificateAuthorizationSessionData, ManagedCertificateSession)> GetAsync(string session)
    {
        var data = await GetSessionAsync(session);
        return (data, Deserialize<ManagedCertificateSession>(data.SerializedAmpliaSession));
    }
}
