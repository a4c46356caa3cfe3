/*
 * Keeps versions of the terms of use and records each user's signed acceptance of the current
 * version. Creating a version copies an uploaded PDF into the terms folder, stores a version row,
 * queues one notification per admin and schedules a follow-up job for the next 01:00. Users accept
 * by one of four signing routes: a two-step remote certificate flow (StartSignatureAsync then
 * CompleteSignatureAsync), an HSM certificate, an account electronic signature, or a trust-service
 * certificate. Each route sends the signed PDF to completeAcceptTermsSignatureAsync, which stores
 * it, records evidences and commits in a single SaveChangesAsync. The remaining methods withdraw
 * consent, list versions and signatures, and stream stored files back.
 */
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.NFEio.Client;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.TermsOfUse;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
namespace Melsano.Signer.Site.Business
{
    public class TermsOfUseService
    {
        private readonly ExceptionBuilder exception;
        private readonly BlobStorage blobStorage;
        private readonly AppDbContext dbContext;
        private readonly BusinessService business;
        private readonly SignatureService signatureService;
        private readonly ModelConverter mc;
        private readonly CertificateRepository certificateRepository;
        private readonly CertificateService certificateService;
        private readonly ElectronicSignatureCertificateService electronicSignatureCertificateService;
        private readonly IOptions<ElectronicSignatureConfig> electronicSignatureConfig;
        private readonly DocumentService documentService;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly UserRepository userRepository;
        private readonly TermsOfUseRepository termsOfUseRepository;
        private readonly NotificationRepository notificationRepository;
        private readonly ISignatureEvidencesVersionService signatureEvidencesVersionService;
        private readonly IJobScheduler jobScheduler;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly ITimeService timeService;
        private readonly AppGeneralConfig appGeneralConfig;

        public TermsOfUseService(
            ExceptionBuilder exception,
            BlobStorage blobStorage,
            AppDbContext dbContext,
            BusinessService business,
            SignatureService signatureService,
            ModelConverter mc,
            CertificateRepository certificateRepository,
            CertificateService certificateService,
            ElectronicSignatureCertificateService electronicSignatureCertificateService,
            IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
            DocumentService documentService,
            IdentifierHandlerProvider identifierHandlerProvider,
            IOptions<AppGeneralConfig> appGeneralConfig,
            UserRepository userRepository,
            TermsOfUseRepository termsOfUseRepository,
            NotificationRepository notificationRepository,
            ISignatureEvidencesVersionService signatureEvidencesVersionService,
            IJobScheduler jobScheduler,
            IOptions<GeneralConfig> generalConfig,
            ITimeService timeService
            )
        {
            this.exception = exception;
            this.blobStorage = blobStorage;
            this.dbContext = dbContext;
            this.business = business;
            this.signatureService = signatureService;
            this.mc = mc;
            this.certificateRepository = certificateRepository;
            this.certificateService = certificateService;
            this.electronicSignatureCertificateService = electronicSignatureCertificateService;
            this.electronicSignatureConfig = electronicSignatureConfig;
            this.documentService = documentService;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.userRepository = userRepository;
            this.termsOfUseRepository = termsOfUseRepository;
            this.notificationRepository = notificationRepository;
            this.signatureEvidencesVersionService = signatureEvidencesVersionService;
            this.jobScheduler = jobScheduler;
            this.generalConfig = generalConfig;
            this.timeService = timeService;
            // Only this options value is unwrapped once here; generalConfig and
            // electronicSignatureConfig keep the IOptions wrapper and read .Value where they are
            // used.
            this.appGeneralConfig = appGeneralConfig.Value;
        }

        /// <summary>
        /// Lists all versions one page at a time, marking the one whose Id equals the current
        /// version's Id as current.
        /// </summary>
        public async Task<PaginatedSearchResponse<TermsOfUseModel>> ListPaginatedAsync(PaginatedSearchParams searchParams)
        {


            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();



            // The two-argument OrderBy takes the sort direction from searchParams.Order, so the
            // page follows creation date in either direction.
            var query = dbContext.TermsOfUseVersions.OrderBy(t => t.CreationDateUtc, searchParams.Order);

            // The count runs on the query before paging, so it gives the total number of versions;
            // with 23 versions, Offset 20 and Limit 10, three items come back and count is 23.
            var count = await query.CountAsync();
            List<TermsOfUseVersion> items = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();

            IEnumerable<TermsOfUseModel> models = items.Select(i => mc.ToModel(i, i.Id == currentTerm.Id));
            return new PaginatedSearchResponse<TermsOfUseModel>(models, count);
        }


        /// <summary>
        /// Returns the calling user's signatures, newest first, with every model's current flag
        /// first set to false.
        /// </summary>
        public async Task<List<SignedTermsOfUseModel>> ListSignedTermsAsync()
        {
            var user = business.UserAgent();
            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();
            List<SignedTermsOfUse> signedTerms = await dbContext.SignedTermsOfUse.Include(st => st.TermsOfUseVersion)
                .Where(st => st.UserId == user.Id).OrderByDescending(st => st.CreationDateUtc).ToListAsync();
            List<SignedTermsOfUseModel> models = signedTerms.ConvertAll(st => mc.ToModel(st, false));

            // The guard keeps First from throwing for a user who has signed nothing; only the
            // newest signature can be flagged current, so older signatures of the same version
            // stay false.
            if (models.Count > 0)
            {
                var fistSignedTerm = models.First();
                fistSignedTerm.IsCurrentUsedVersion = fistSignedTerm.VersionId == currentTerm.Id;
            }

            return models;
        }

        /// <summary>
        /// fileId names a blob already in the uploads folder; it is copied under the same name, so
        /// StorageId equals the uploaded file's id.
        /// </summary>
        public async Task CreateNewTermsOfUseAsync(Guid fileId)
        {
            var user = business.UserAgent();


            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, fileId.ToString(), BlobStorageFolders.TermsOfUse, fileId.ToString());

            var termsVersion = new TermsOfUseVersion
            {
                StorageId = fileId.ToString(),
                CreationDate = DateTimeOffset.Now
            };
            dbContext.TermsOfUseVersions.Add(termsVersion);

            // This first save comes before the event and notifications because both use
            // termsVersion.Id.
            await dbContext.SaveChangesAsync();

            business.AddEvent(EventTypes.TermsOfUseCreated, termsVersion, null);
            var adminsToNotify = await userRepository.SelectByAdminRoleAsync(true);

            List<Notification> adminNotifications = new List<Notification>();
            foreach (var admin in adminsToNotify)
            {
                // The culture context is scoped per iteration, so each admin's notification is
                // built in that admin's NotificationLanguage and the context is disposed before
                // the next admin.
                using var culture = generalConfig.Value.GetCultureInfo(admin.NotificationLanguage).CreateContext();
                var notification = await notificationRepository.CreateTermsOfUseUpdatedAdminNotificationAsync(
                    admin.Id,
                    admin.EmailAddress,
                    admin.Name,
                    user.Name,
                    termsVersion.Id);

                adminNotifications.Add(notification);
            }

            // Notifications are saved before any job is enqueued because each job receives
            // notification.Id.
            dbContext.Notifications.AddRange(adminNotifications);
            await dbContext.SaveChangesAsync();

            foreach (var notification in adminNotifications)
            {
                // foreach gives each iteration its own notification variable, so every enqueued
                // job captures a different Id.
                jobScheduler.Enqueue<INotifyJob>(
                    j => j.RunAsync(notification.Id, Hangfire.JobCancellationToken.Null, null));
            }

            // Works out the next 01:00 in the configured default time zone, keeping that zone's
            // offset.
            var nowTime = timeService.GetDateNow().ToDefaultTimeZone(generalConfig);
            var executeToday = new DateTimeOffset(
                nowTime.Year,
                nowTime.Month,
                nowTime.Day,
                1,
                0,
                0,
                nowTime.Offset);

            // At 14:30 today's 01:00 has passed, so the job moves to 01:00 tomorrow; at 00:40 it
            // runs today. At exactly 01:00 the <= also moves it to the next day.
            if (executeToday <= nowTime)
            {
                executeToday = executeToday.AddDays(1);
            }

            jobScheduler.Schedule<INotifyJob>(j => j.RunCreateTermsOfUseNotificationJobsAsync(termsVersion.Id, Hangfire.JobCancellationToken.Null), executeToday);
        }

        /// <summary>
        /// First step of the remote certificate flow: it checks the version and the certificate
        /// owner, then hands the current terms PDF to the signature service, which returns what the
        /// client needs to sign.
        /// </summary>
        public async Task<StartSignatureResponse> StartSignatureAsync(TermsOfUseStartSignatureRequest request)
        {

            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            // Only the current version can be signed; a client holding an older version id gets
            // TermsOfUseVersionInvalid.
            if (currentTerm.Id != request.VersionId)
            {
                throw exception.Api(ErrorCodes.TermsOfUseVersionInvalid);
            }

            var certificate = CertificateUtilities.DecodePKCertificateExternal(request.Certificate, exception);


            var user = business.UserAgent();
            var identifierHandler = identifierHandlerProvider.GetHandlerFromDefaultIdentifier(user);
            var identifierFromCertificate = identifierHandler.GetIdentifierFromPkCertificate(certificate);

            // A user with no stored identifier may sign with any certificate; otherwise the
            // identifier read from the certificate must match, and the error carries both values.
            if (!string.IsNullOrEmpty(user.Identifier) && identifierFromCertificate != user.Identifier)
            {
                throw exception.Api(identifierHandler.MismatchErrorCode, new { identifierFromCertificate, userIdentifier = user.Identifier });
            }

            // The version id travels in the callback arguments; CompleteSignatureAsync reads it
            // back from there rather than from its own request.
            SignatureCallbackArgument callbackArguments = new()
            {
                TermsOfUseVersionId = request.VersionId
            };

            var documentStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, currentTerm.StorageId);

            var detachedPkCertificate = CertificateUtilities.DecodePKCertificateExternal(request.Certificate, exception);

            return await signatureService.StartSignatureAsync(documentStream, "application/pdf", detachedPkCertificate, user, null, overrideCallbackArguments: callbackArguments, isTermsOfUse: true);
        }

        /// <summary>
        /// Second step of the remote flow. On success it records acceptance of the version carried
        /// in the callback arguments, without checking it against the current version again.
        /// </summary>
        public async Task<CompleteSignatureResponse> CompleteSignatureAsync(CompleteSignatureRequest request, string ipAddress)
        {
            (CompleteSignatureResponse response, CompleteSignatureResponseDto completeSignatureResult) =
                await signatureService.CompleteSignatureAsync(request.Token, request.Signature);
            // A failed completion is returned unchanged, with no acceptance recorded and no
            // cleanup job queued.
            if (!response.Success)
            {
                return response;
            }

            SignatureCallbackArgument callbackArgument = completeSignatureResult.CallbackArgument;
            await completeAcceptTermsSignatureAsync(
                callbackArgument.TermsOfUseVersionId,
                completeSignatureResult.Content,
                request.Evidences,
                ipAddress);

            // Cleanup of the signature process is queued only after acceptance has been recorded;
            // if recording throws, this line is never reached.
            jobScheduler.Enqueue<IDeleteSignatureProcessJob>(
                j => j.RunAsync(request.Token, callbackArgument.TransferDataStorageId, Hangfire.JobCancellationToken.Null));

            return response;
        }

        /// <summary>
        /// Signs the current terms on the server with a stored HSM certificate, unlocked by the PIN
        /// from the request, and records a non-electronic acceptance.
        /// </summary>
        public async Task HsmSignatureAsync(TermsOfUseHsmSignatureRequest request, string ipAddress)
        {
            TermsOfUseVersion term = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            if (term.Id != request.VersionId)
            {
                throw exception.Api(ErrorCodes.TermsOfUseVersionInvalid);
            }

            var certificate = await certificateRepository.SelectByIdAsync(request.CertificateId);

            var content = await certificateService.GetHsmCertificateContentAsync(certificate);
            // The certificate content comes from certificateService and is paired with the private
            // key obtained through the request's HSM PIN.
            PKCertificateWithKey hsmCertificate = new(
                PKCertificate.Decode(content),
                certificateService.GetHsmPrivateKey(certificate, request.HsmPin));

            var termsStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, term.StorageId);

            CompletedFileSignatureDto fileSignature = await signatureService.SignFileWithCertificateAsync(termsStream, "application/pdf", true, null, hsmCertificate, business.UserAgent());

            await completeAcceptTermsSignatureAsync(term.Id, fileSignature.SignedFile, request.Evidences, ipAddress, isElectronic: false);
        }

        /// <summary>
        /// Signs the current terms with the account electronic signature certificate supplied by
        /// electronicSignatureCertificateService, not with a certificate of the user's own.
        /// </summary>
        public async Task ElectronicSignatureAsync(TermsOfUseElectronicSignatureRequest request, string ipAddress)
        {
            TermsOfUseVersion term = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            // Both the global electronic signature switch and the terms-specific switch must be
            // on; either one being off rejects the request before the version check.
            if (!electronicSignatureConfig.Value.Enabled || !electronicSignatureConfig.Value.EnableElectronicSignatureOfTermsOfUse)
            {
                throw exception.Api(ErrorCodes.ElectronicSignatureDisabled);
            }

            if (term.Id != request.VersionId)
            {
                throw exception.Api(ErrorCodes.TermsOfUseVersionInvalid);
            }

            // Geolocation evidence is checked before any certificate or file is loaded.
            electronicSignatureCertificateService.ValidateGeolocationProvided(request.Evidences);

            PKCertificateWithKey eSignatureCertificate = await electronicSignatureCertificateService.GetCertificateAsync();

            var termsStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, term.StorageId);

            // This route turns off certificate validation and marks the signature as an account
            // electronic signature.
            CompletedFileSignatureDto fileSignature = await signatureService.SignFileWithCertificateAsync(termsStream, "application/pdf", true, null, eSignatureCertificate, business.UserAgent(), isAccountElectronicSignature: true, validateCertificate: false);

            await completeAcceptTermsSignatureAsync(term.Id, fileSignature.SignedFile, request.Evidences, ipAddress, isElectronic: true);
        }

        /// <summary>
        /// Shared end of every signing route. It sets the user's accepted version, saves an
        /// evidences file with its SHA-256, stores the signed PDF under a new Guid, adds the
        /// SignedTermsOfUse row and event, then commits.
        /// </summary>
        private async Task completeAcceptTermsSignatureAsync(int termsVersionId, Stream signedFile, SignatureEvidencesFromClientModel clientEvidences, string ipAddress, bool isElectronic = false)
        {
            var user = business.UserAgent();

            // This change to the user only takes effect through the SaveChangesAsync below; if
            // that save fails, the acceptance is not stored.
            user.MostRecentAcceptedTermsOfUseVersionId = termsVersionId;

            // clientEvidences can be null (the trust-service route passes null), which leaves
            // Geolocation null; the IP address and verified account email always come from the
            // server side.
            SignatureEvidencesModel evidences = new()
            {
                Version = signatureEvidencesVersionService.GetVersion(),
                Geolocation = clientEvidences?.Geolocation,
                IpAddress = ipAddress,
                AuthenticationTypes = new List<AuthenticationTypes> { AuthenticationTypes.AccountVerified },
                AccountVerifiedEmail = user.EmailAddress,
            };

            (string evidencesStorageId, string evidencesSha256) = await documentService.SaveEvidencesFileAsync(evidences, saveSha256: true);

            var signedTerm = new SignedTermsOfUse
            {
                StorageId = Guid.NewGuid().ToString(),
                UserId = user.Id,
                TermsOfUseVersionId = termsVersionId,
                CreationDate = DateTimeOffset.Now,
                IsElectronic = isElectronic,
                EvidencesStorageId = evidencesStorageId,
                EvidencesSha256 = evidencesSha256,
            };

            await dbContext.SignedTermsOfUse.AddAsync(signedTerm);
            // The blob is written before the commit, so a failed upload stops everything before
            // any row is committed.
            await blobStorage.PutAsync(BlobStorageFolders.SignedTermsOfUse, signedTerm.StorageId, signedFile);
            // Tracking is off because the subscription is only read, to supply its Id for the
            // event.
            Subscription subscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id, isActive: true, enableTracking: false); //Optimization: the subscription isn't being edited
            business.AddEvent(EventTypes.SignedTermsOfUsed, termsVersionId, subscription.Id, $"TermOfUseVersion: {termsVersionId}");

            // Only the commit is guarded. If it fails, a job is queued to delete the signed PDF
            // just uploaded, and throw; rethrows the original exception to the caller.
            try
            {
                await dbContext.SaveChangesAsync();
            }
            catch
            {
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.SignedTermsOfUse, signedTerm.StorageId, Hangfire.JobCancellationToken.Null));
                throw;
            }
        }

        /// <summary>
        /// Withdraws the user's consent by clearing the accepted version and recording an event
        /// that names the version withdrawn.
        /// </summary>
        public async Task RemoveConsentAsync()
        {
            User user = business.UserAgent();

            // The id is captured before it is cleared below, so the event still records which
            // version was withdrawn.
            var termOfUseVersionId = user.MostRecentAcceptedTermsOfUseVersionId;

            var subscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id, true, false);

            // A user with no accepted version gets NoMostRecentAcceptedTermsOfUseVersion; the
            // subscription lookup above has already run by then.
            if (user.MostRecentAcceptedTermsOfUseVersionId is null)
            {
                throw exception.Api(ErrorCodes.NoMostRecentAcceptedTermsOfUseVersion);
            }

            user.MostRecentAcceptedTermsOfUseVersionId = null;

            business.AddEvent(EventTypes.RemoveTermsOfUseConsent, termOfUseVersionId.Value, subscription.Id, $"TermOfUseVersion: {termOfUseVersionId}");

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// With a versionId it loads that version; with null it loads the current one.
        /// </summary>
        public async Task<(Stream termsFile, string contentType, string downloadedFilename)> GetTermsFileAsync(int? versionId)
        {
            var termsVersion = await (versionId.HasValue ? termsOfUseRepository.SelectVersionByIdAsync(versionId.Value) : termsOfUseRepository.GetCurrentTermsVersionAsync());

            var fileContent = await blobStorage.OpenReadAsync(BlobStorageFolders.TermsOfUse, termsVersion.StorageId.ToString());

            // The file name uses the versionId argument, not the loaded version's Id: 3 gives
            // terms-v3.pdf, while null interpolates as empty and gives terms-v.pdf.
            return (fileContent, "application/pdf", $"terms-v{versionId}.pdf");
        }

        /// <summary>
        /// Finds a signed terms row by its own Id and opens its PDF from the signed terms folder,
        /// naming the file after the version that was signed.
        /// </summary>
        public async Task<(Stream termsFile, string contentType, string downloadedFilename)> GetSignedTermFileAsync(Guid signedTermId)
        {
            SignedTermsOfUse signedTerms = await dbContext.SignedTermsOfUse
                .Include(st => st.TermsOfUseVersion)
                .FirstOrDefaultAsync(st => st.Id == signedTermId);

            var fileContent = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedTermsOfUse, signedTerms.StorageId.ToString());

            return (fileContent, "application/pdf", $"terms-v{signedTerms.TermsOfUseVersionId}.pdf");
        }

        /// <summary>
        /// Returns true when no current version exists, or when the user's last accepted version is
        /// the current one; an acceptance of any older version gives false.
        /// </summary>
        public async Task<bool> UserHasAcceptedCurrentTermsAsync()
        {
            var user = business.UserAgent();
            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            return currentTerm is null || user.MostRecentAcceptedTermsOfUseVersionId == currentTerm.Id;
        }

        /// <summary>
        /// Trust-service route: request.Code and request.State are exchanged for a certificate with
        /// key, which signs the current terms. Acceptance is recorded with no client evidences and
        /// the default non-electronic flag.
        /// </summary>
        public async Task<CompleteSignatureResponse> TspSignatureAsync(TermsOfUseTspSignatureRequest request, string ipAddress)
        {
            TermsOfUseVersion term = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            // The version check sits outside the try, so a stale version throws instead of
            // returning a failed response.
            if (term.Id != request.VersionId)
            {
                throw exception.Api(ErrorCodes.TermsOfUseVersionInvalid);
            }

            try
            {
                (TrustServicePKCertificateWithKey certificateWithKey, _, _, _) = await signatureService.GetTspCertificateAsync(request.Code, request.State);

                var termsStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, term.StorageId);

                CompletedFileSignatureDto fileSignature = await signatureService.SignFileWithCertificateAsync(termsStream, "application/pdf", true, null, certificateWithKey, business.UserAgent());

                await completeAcceptTermsSignatureAsync(term.Id, fileSignature.SignedFile, null, ipAddress);

                CompleteSignatureResponse response = new()
                {
                    Success = true,
                };
                return response;
            }
            catch (ValidationException ex)
            {
                CompleteSignatureResponse response = new()
                {
                    Success = false,
                    ValidationResults = mc.ToModel(ex.ValidationResults),
                };
                return response;
            }
        }
    }
}
