/*
 * Manages certificates held in the local database and their managed counterparts in the Amplia
 * certificate management service. Lookups read local rows through repositories. Certificate
 * content is fetched remotely and decoded into PKCertificate objects. Activation pairs the user
 * with the certificate, then creates a remote OTP client and pairs the device with both. PIN/PUK
 * changes and SMS number confirmations go to the remote service first; local state changes only
 * after the call returns. Deactivation deletes the user's paired devices for the certificate and
 * removes the pairing in one save.
 */
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Pki;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Certificates;
using Melsano.Psc.Api.ManagedCertificates;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PscApplicationRepository = Melsano.Psc.Site.Business.Repositories.PscApplicationRepository;
using CertificateRepository = Melsano.Psc.Site.Business.Repositories.CertificateRepository;
using UserRepository = Melsano.Psc.Site.Business.Repositories.UserRepository;
using DeviceRepository = Melsano.Psc.Site.Business.Repositories.DeviceRepository;
using Certificate = Melsano.Psc.Site.Entities.Certificate;

namespace Melsano.Psc.Site.Business;

public class CertificateService
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly PscApplicationRepository pscApplicationRepository;
    private readonly CertificateRepository certificateRepository;
    private readonly UserRepository userRepository;
    private readonly UserService userService;
    private readonly DeviceRepository deviceRepository;
    private readonly DeviceService deviceService;
    private readonly IAmpliaCertificateManagementService certificateManagementService;

    public CertificateService(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        PscApplicationRepository pscApplicationRepository,
        CertificateRepository certificateRepository,
        UserRepository userRepository,
        UserService userService,
        DeviceRepository deviceRepository,
        DeviceService deviceService,
        IAmpliaCertificateManagementService certificateManagementService)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.pscApplicationRepository = pscApplicationRepository;
        this.certificateRepository = certificateRepository;
        this.userRepository = userRepository;
        this.userService = userService;
        this.deviceRepository = deviceRepository;
        this.deviceService = deviceService;
        this.certificateManagementService = certificateManagementService;
    }

    /// <summary>
    /// A null id is rejected with MissingCertificateId. Otherwise the repository's result is
    /// returned as is.
    /// </summary>
    public async Task<Certificate> GetCertificateByIdAsync(Guid? certificateId)
    {
        if (certificateId == null)
            throw exception.Api(ErrorCodes.MissingCertificateId);

        var certificate = await certificateRepository.SelectByIdAsync(certificateId.Value);

        return certificate;
    }

    /// <summary>
    /// Given a Certificate from our database, get the PKCertificate object wich contains its content
    /// </summary>
    public async Task<PKCertificate> GetPkCertificateAsync(Certificate certificate)
    {
        return await GetPkCertificateAsync(certificate.ManagedCertificateId);
    }

    /// <summary>
    /// Given an ManagedCertificateId, get the PKCertificate object wich contains its content
    /// </summary>
    public async Task<PKCertificate> GetPkCertificateAsync(Guid managedCertificateId)
    {
        // The remote managed certificate holds the encoded content; the local Certificate row
        // keeps only its ManagedCertificateId.
        var actualCert = await certificateManagementService.GetAsync(managedCertificateId);
        return PKCertificate.Decode(actualCert.CertificateContent);
    }

    public async Task<List<Certificate>> DiscoverUserCertificatesAsync(UserCertificatesDiscoveryData data)
    {
        // Discovery requires valid application client credentials. A bad pair raises
        // InvalidApplicationClientIdOrSecret before any certificate is read.
        var authenticated = await pscApplicationRepository.ValidateClientCredentialsAsync(data.ClientId, data.ClientSecret);
        if (!authenticated)
            throw exception.Api(ErrorCodes.InvalidApplicationClientIdOrSecret);

        var certificates = await certificateRepository.SelectByIdentifierAsync(data.Identifier, data.IdentifierType);

        return certificates;
    }

    /// <summary>
    /// Passes only when the list is non-empty and every redirect host appears among the
    /// certificate's DNS names. For example, hosts A and B against DNS names {A} fail, and an empty
    /// list always fails.
    /// </summary>
    public void VerifyRedirectUris(List<Uri> redirectUris, PKCertificate certificate)
    {
        var hostList = redirectUris.ConvertAll(u => u.DnsSafeHost);
        if (hostList.Any() && hostList.All(h => certificate.Extensions.GetDnsNames().Contains(h)))
            return;

        throw exception.Api(ErrorCodes.InvalidRedirectUri);
    }

    /// <summary>
    /// The saveChanges flag reaches the repository only when a new pairing is made; an existing
    /// pairing causes no write.
    /// </summary>
    public async Task PairUserWithManagedCertificateIfNotAlreadyAsync(User user, Certificate certificate, bool saveChanges = true)
    {
        var paired = await userRepository.IsUserPairedWithCertificateAsync(user.Id, certificate.Id);
        if (!paired)
        {
            await userRepository.PairWithCertificateAsync(user.Id, certificate.Id, saveChanges);
        }
    }

    public async Task<GeneratedOtpClient> ActivateCertificateAsync(ManagedCertificateSession session, CertificateUsageSessionData sessionData, User user)
    {
        var cert = await certificateRepository.SelectByManagedCertificateIdAsync(sessionData.ManagedCertificateId);
        // The user pairing is requested with saveChanges false, so that call leaves it unsaved.
        await PairUserWithManagedCertificateIfNotAlreadyAsync(user, cert, false);

        var otpClient = await certificateManagementService.CreateOtpClientAsync(session);

        // The device is paired with both the certificate and the id of the OTP client just created
        // remotely.
        await deviceRepository.PairWithCertificateAsync(sessionData.DeviceId.Value, cert.Id, otpClient.Id);

        return otpClient;
    }

    public async Task<ChangePinPukResult> UpdateCertificatePinPukAsync(
        ManagedCertificateSession session, CertificateUsageSessionData sessionData,
        PinOrPuk pinOrPuk, string newPin, string newPuk)
    {
        var certificate = await certificateRepository.SelectByManagedCertificateIdAsync(sessionData.ManagedCertificateId);

        // The remote change runs before the local update. If it throws, PinPukVersion stays
        // unchanged; on success it rises by one, for example from 3 to 4.
        var res = await certificateManagementService.ChangePinPukAsync(session, pinOrPuk, newPin, newPuk);

        certificate.PinPukVersion += 1;
        await dbContext.SaveChangesAsync();

        return res;
    }

    public async Task<ConfirmSmsAuthNumberChangeModel> ConfirmSmsAuthNumberChangeAsync(ManagedCertificateSmsAuthNumberChangeSession session, string code)
    {
        var result = await certificateManagementService.ConfirmSmsAuthNumberChangeAsync(session, code);

        if (!result.Success)
        {
            // Only InvalidConfirmationCode is turned into a failure model, mapped from the Amplia
            // enum to the API enum. Any other failure raises an exception that includes the
            // reason.
            return result.Failure switch
            {
                Melsano.Amplia.Api.ManagedCertificates.ConfirmSmsAuthNumberChangeFailures.InvalidConfirmationCode => new ConfirmSmsAuthNumberChangeModel
                {
                    Failure = Api.ManagedCertificates.ConfirmSmsAuthNumberChangeFailures.InvalidConfirmationCode
                },
                _ => throw new Exception($"Unexpected failure with SMS auth number change. Reason: {result.Failure}")
            };
        }

        return new ConfirmSmsAuthNumberChangeModel
        {
            Success = true
        };
    }

    public async Task DeactivateCertificateAsync(PairedUser toBeRemovedPairedUser)
    {
        // Devices are taken from the pairing's loaded User. Their deletion is not saved by that
        // call; the SaveChangesAsync below commits it together with the pairing removal.
        await deviceService.DeletePairedDevicesByCertificateIdAsync(toBeRemovedPairedUser.User.Devices, toBeRemovedPairedUser.CertificateId, false);

        dbContext.PairedUsers.Remove(toBeRemovedPairedUser);
        await dbContext.SaveChangesAsync();
    }
}
