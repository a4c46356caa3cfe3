/*
 * Wraps Amplia managed-certificate issuance calls and turns their known failures into localized
 * API errors. StartIssueAsync checks the order secrets, and TryGenerateKeyAsync and
 * TryCompleteIssueAsync run key generation and issue completion for a session.
 * AddIssuedCertificateAsync stores the issued certificate, an optional pending-signature
 * notification and the user and device pairings in one SaveChangesAsync. When no device is given,
 * it then deletes the OTP client used for the issue from Amplia.
 */
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Error;
using Melsano.Psc.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Business
{
    public class IssueService
    {
        readonly AppDbContext dbContext;
        readonly ExceptionBuilder exception;
        readonly CertificateRepository certificateRepository;
        readonly UserRepository userRepository;
        readonly DeviceRepository deviceRepository;
        readonly CertificateNotificationRepository certificateNotificationRepository;
        readonly IAmpliaCertificateManagementService certificateManagementService;
        readonly ILogger<IssueService> logger;

        public IssueService(AppDbContext dbContext, ExceptionBuilder exception, CertificateRepository certificateRepository, UserRepository userRepository, DeviceRepository deviceRepository, CertificateNotificationRepository certificateNotificationRepository, IAmpliaCertificateManagementService certificateManagementService, ILogger<IssueService> logger)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.certificateRepository = certificateRepository;
            this.userRepository = userRepository;
            this.deviceRepository = deviceRepository;
            this.certificateNotificationRepository = certificateNotificationRepository;
            this.certificateManagementService = certificateManagementService;
            this.logger = logger;
        }

        public async Task<StartIssueResult> StartIssueAsync(string orderNumber, string issueSecret, string additionalIssueSecret = null)
        {
            var startIssueResult = await certificateManagementService.StartIssueAsync(orderNumber, issueSecret, additionalIssueSecret);
            if (!startIssueResult.Success)
            {
                Exception ex;
                // Only a failed result is translated; a successful one is returned unchanged.
                switch (startIssueResult.Failure)
                {
                    case StartIssueManagedCertificateFailures.WrongSecret:
                        // For a wrong secret: an unlocked order gives InvalidIssueSecret, a locked
                        // order with an unlock time gives LockedIssueSecret with OrderUnlocksOn in
                        // the message details, and a locked order without one gives the indefinite
                        // variant.
                        if (!startIssueResult.IsOrderLocked)
                        {
                            ex = exception.Api(ErrorCodes.InvalidIssueSecret);
                        }
                        else if(startIssueResult.OrderUnlocksOn.HasValue)
                        {
                            ex = exception.Api(ErrorCodes.LockedIssueSecret, new { OrderUnlocksOn = startIssueResult.OrderUnlocksOn });
                        }
                        else
                        {
                            ex = exception.Api(ErrorCodes.LockedIssueSecretIndefinitely);
                        }
                        break;
                    case StartIssueManagedCertificateFailures.AdditionalSecretNeeded:
                        // The unlock time, when present, is passed as details so the localized
                        // message can show it.
                        if (startIssueResult.OrderUnlocksOn.HasValue)
                        {
                            ex = exception.Api(ErrorCodes.MissingAdditionalIssueSecret, new { OrderUnlocksOn = startIssueResult.OrderUnlocksOn });
                        }
                        else
                        {
                            ex = exception.Api(ErrorCodes.MissingAdditionalIssueSecretIndefinitely);
                        }
                        break;
                    case StartIssueManagedCertificateFailures.OrderCanceled:
                        ex = exception.Api(ErrorCodes.OrderCanceled);
                        break;
                    case StartIssueManagedCertificateFailures.AlreadyIssued:
                        ex = exception.Api(ErrorCodes.OrderAlreadyIssued);
                        break;
                    default:
                        // Any other failure becomes a plain Exception rather than an ApiException,
                        // with the failure value in its text.
                        ex = new Exception($"Error with issue start. Reason: {startIssueResult.Failure}");
                        break;
                }
                throw ex;
            }

            return startIssueResult;
        }

        public async Task<GenerateKeyResult2> TryGenerateKeyAsync(Melsano.Amplia.Client.ManagedCertificateIssueSession session, string pin, string puk = null)
        {
            try
            {
                // Three groups of Amplia error codes map to distinct API errors; any other Amplia
                // error propagates unchanged. The translated errors do not attach the Amplia
                // exception as their inner exception.
                return await certificateManagementService.GenerateKey2Async(session, pin, puk);
            }
            catch (Melsano.Amplia.Client.AmpliaException ex) when (ex.Code == Melsano.Amplia.Api.ErrorCodes.BadRequest || ex.Code == Melsano.Amplia.Api.ErrorCodes.BadOtpClient)
            {
                //OtpClient is invalid or internally inconsistent
                throw exception.Api(ErrorCodes.ErrorCreatingDevice);
            }
            catch (Melsano.Amplia.Client.AmpliaException ex) when (ex.Code == Melsano.Amplia.Api.ErrorCodes.AdminKeyIdDifferentFromOtpClientId)
            {
                //OtpClient was already used for security operations
                throw exception.Api(ErrorCodes.OtpClientAlreadyHasCertificate);
            }
            catch (Melsano.Amplia.Client.AmpliaException ex) when (ex.Code == Melsano.Amplia.Api.ErrorCodes.GeneratedKeyAlreadyExists)
            {
                //OtpClient was used for security operations
                throw exception.Api(ErrorCodes.OtpClientAlreadyInUse);
            }
        }

        public async Task<CompleteIssueResult> TryCompleteIssueAsync(Melsano.Amplia.Client.ManagedCertificateIssueSession session, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk)
        {
            try
            {
                // Both a bad request and an invalid OTP surface as ErrorCreatingDevice; other
                // Amplia errors propagate unchanged.
                return await certificateManagementService.CompleteIssue2Async(session, otpClientId, otpValue, pinOrPuk);
            }
            catch (Melsano.Amplia.Client.AmpliaException ex) when (ex.Code == Melsano.Amplia.Api.ErrorCodes.BadRequest || ex.Code == Melsano.Amplia.Api.ErrorCodes.InvalidOtp)
            {
                throw exception.Api(ErrorCodes.ErrorCreatingDevice);
            }
        }

        public async Task<PendingSignature> AddIssuedCertificateAsync(CompleteIssueResult completeIssueResult, CertificateIssueSessionData sessionData, User user, Device device, Guid otpClientId)
        {
            //Create certificate
            var cert = await certificateRepository.CreateAsync(completeIssueResult.Certificate, sessionData.OrderNumber, saveChanges: false);

            //Create pending signature notification
            PendingSignature pendingSignature = null;
            // Without a pending signature from Amplia, the method returns null.
            if (completeIssueResult.PendingSignature != null)
            {
                pendingSignature = await certificateNotificationRepository.CreatePendingSignatureNotificationAsync(cert, Utils.ConvertAmpliaModel(completeIssueResult.PendingSignature), saveChanges: false);
            }

            //Pair device/user with certificate
            await userRepository.PairWithCertificateAsync(user.Id, cert.Id, saveChanges: false);
            if (device != null)
            {
                await deviceRepository.PairWithCertificateAsync(device.Id, cert.Id, otpClientId, saveChanges: false);
            }

            //Save changes to database
            await dbContext.SaveChangesAsync();

            // The OTP client is deleted only after the local commit succeeds. A failure is only
            // logged, so the stored certificate and pairings remain.
            if (device == null)
            {
                try
                {
                    //This OTP client was temporarly generated by this operation (not bound to any device) and may be safely deleted
                    await certificateManagementService.DeleteOtpClientsAsync(new[] { otpClientId });
                }
                catch (Exception ex)
                {
                    logger.LogWarning(EventIds.OtpClientAutoDeletionFailed, ex);
                }
            }

            return pendingSignature;
        }
    }
}
