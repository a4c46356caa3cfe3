using Melsano.Abstractions;
using Melsano.Amplia.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;

namespace Melsano.Psc.Site.Services;

public class CertificateUsageSessionData : SessionData
{
    public Guid ManagedCertificateId { get; set; }
    public Guid? DeviceId { get; set; }
    public string Subject { get; set; }
    public TimeSpan AmpliaSessionLifetime { get; set; }
    public string SerializedAmpliaSession { get; set; }
}

/// <summary>
/// An authenticated use of a managed certificate (sign, change PIN/PUK or SMS number, pair),
/// holding the Amplia session obtained by OTP or SMS authentication.
/// </summary>
public class CertificateUsageSessionService(BlobStorage blobStorage, ExceptionBuilder exception, ITimeProvider timeProvider, UserRepository userRepository)
    : SessionService<CertificateUsageSessionData>(blobStorage, exception, timeProvider, BlobStorageFolders.CertificateUsageSessions)
{
    public Task<string> CreateAsync(ManagedCertificateSession ampliaSession, TimeSpan lifetime, Guid managedCertificateId, Guid? deviceId, string subject) =>
        CreateSessionAsync(new CertificateUsageSessionData
        {
            ManagedCertificateId = managedCertificateId,
            DeviceId = deviceId,
            Subject = subject,
            AmpliaSessionLifetime = lifetime,
            SerializedAmpliaSession = Serialize(ampliaSession)
        }, lifetime);

    public Task<(CertificateUsageSessionData, ManagedCertificateSession)> GetAsync(string session, Guid? deviceId, Entities.User user,
        bool checkUserPairing = false, bool requireAccessTokenToBeAssociated = false, bool requireConsentConfirmation = false) =>
        GetAsync<ManagedCertificateSession>(session, deviceId, user, checkUserPairing, requireAccessTokenToBeAssociated, requireConsentConfirmation);

    /// <summary>
    /// The session must belong to this user and device; checkUserPairing also asks the user to be
    /// paired with the certificate. The access-token and consent flags have no rule here yet.
    /// </summary>
    public async Task<(CertificateUsageSessionData, TSession)> GetAsync<TSession>(string session, Guid? deviceId, Entities.User user,
        bool checkUserPairing = false, bool requireAccessTokenToBeAssociated = false, bool requireConsentConfirmation = false)
        where TSession : ApiSession
    {
        var data = await GetSessionAsync(session);
        if (data.Subject != user.Subject || data.DeviceId != deviceId)
            throw Exception.Api(ErrorCodes.InvalidTicket);
        if (checkUserPairing && !await userRepository.IsUserPairedWithManagedCertificateAsync(user.Id, data.ManagedCertificateId))
            throw Exception.Api(ErrorCodes.CERTIFICATE_NOT_ASSOCIATED_WITH_USER);
        return (data, Deserialize<TSession>(data.SerializedAmpliaSession));
    }

    public Task UpdateAmpliaSessionAsync(CertificateUsageSessionData data, ApiSession ampliaSession)
    {
        data.SerializedAmpliaSession = Serialize(ampliaSession);
        return SaveAsync(data);
    }
}
