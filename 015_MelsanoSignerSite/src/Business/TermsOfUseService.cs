/*
 * Manages terms-of-use versions and users' acceptance of them. Administrators upload new versions
 * and list, inspect and download signed acceptances; the current user accepts the current version
 * by signing its PDF. Every acceptance path ends in completeAcceptTermsSignatureAsync, which
 * stores the signed file and an evidences file, sets the user's accepted version, adds an event
 * and saves. The paths are a remote certificate (StartSignatureAsync, then
 * CompleteSignatureAsync), an HSM key, the electronic signature certificate, or a trust service
 * provider. Rows are read through AppDbContext and the repositories, files live in BlobStorage
 * folders, and notifications and cleanup are handed to the job scheduler.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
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
using Melsano.Commons.EmailSender;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Spa.Engine;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Methods that act for the current user read that user from business.UserAgent() each time
    /// they run, rather than keeping it in a field.
    /// </summary>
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
        private readonly SocialNameFormatter socialNameFormatter;
        private readonly IdentifierScopeConfig identifierScopeConfig;
        private readonly ILogger<TermsOfUseService> logger;
        private readonly IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// AppGeneralConfig and IdentifierScopeConfig are unwrapped once here. The general and
        /// electronic signature options stay as IOptions and are read through Value where they are
        /// used.
        /// </summary>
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
            ITimeService timeService,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            ILogger<TermsOfUseService> logger,
            IHttpContextAccessor httpContextAccessor,
            SocialNameFormatter socialNameFormatter)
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
            this.httpContextAccessor = httpContextAccessor;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.identifierScopeConfig = identifierScopeConfig.Value;
            this.logger = logger;
            this.socialNameFormatter = socialNameFormatter;
        }

        /// <summary>
        /// Returns a paginated list of terms of use versions.
        /// </summary>
        public async Task<PaginatedSearchResponse<TermsOfUseModel>> ListPaginatedAsync(PaginatedSearchParams searchParams)
        {
            // Loaded once so each version on the page can be flagged as current by comparing its
            // id with this one.
            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            // The count is taken on the whole ordered query before Skip and Take, so it is the
            // total number of versions, not the size of the page.
            var query = dbContext.TermsOfUseVersions.OrderBy(t => t.CreationDateUtc, searchParams.Order);
            var count = await query.CountAsync();
            var items = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();

            // Counts are fetched in one grouped query for the page's ids only. A version nobody
            // signed has no dictionary entry, and GetValueOrDefault turns that into 0.
            var signatureCounts = await countSignaturesByVersionAsync(items.ConvertAll(i => i.Id));
            var models = items.Select(i => mc.ToModel(i, i.Id == currentTerm.Id, signatureCounts.GetValueOrDefault(i.Id)));
            return new PaginatedSearchResponse<TermsOfUseModel>(models, count);
        }

        private async Task<Dictionary<int, int>> countSignaturesByVersionAsync(List<int> versionIds)
        {
            // An empty page skips the database call and yields an empty map.
            if (versionIds.Count == 0)
                return new Dictionary<int, int>();

            // Grouping and counting run in the database. Example: signed rows for versions 4, 4
            // and 7 with ids [4, 7, 9] give {4: 2, 7: 1}, with no entry for 9.
            return await dbContext.SignedTermsOfUse.AsNoTracking()
                .Where(st => versionIds.Contains(st.TermsOfUseVersionId))
                .GroupBy(st => st.TermsOfUseVersionId)
                .Select(g => new
                {
                    VersionId = g.Key,
                    Count = g.Count()
                })
                .ToDictionaryAsync(g => g.VersionId, g => g.Count);
        }

        /// <summary>
        /// Returns a paginated list of the signed terms of use.
        /// </summary>
        public async Task<PaginatedSearchResponse<SignedTermsOfUseListItemModel>> ListSignedTermsPaginatedAsync(SignedTermsOfUseSearchParams searchParams)
        {
            // Starts from all signed rows matching the search text. Whether the default identifier
            // takes part in the match depends on the identifier scope configuration.
            var query = dbContext.SignedTermsOfUse.AsNoTracking()
                .WithSearchTerm(searchParams.Q, identifierScopeConfig.IsDefaultIdentifierSearchable());

            // Either bound may be missing, which leaves that side of the range open. Both are
            // converted to UTC because they are compared with CreationDateUtc.
            var startDateUtc = searchParams.StartDate?.UtcDateTime;
            var endDateUtc = searchParams.EndDate?.UtcDateTime;

            // A specific version filter takes precedence, so LatestOnly is ignored whenever
            // VersionId is given.
            if (searchParams.VersionId is not null)
                query = query.Where(st => st.TermsOfUseVersionId == searchParams.VersionId.Value);
            else if (searchParams.LatestOnly)
                query = query.Where(other => !dbContext.SignedTermsOfUse.Any(newer =>
                    newer.UserId == other.UserId
                    && (startDateUtc == null || newer.CreationDateUtc >= startDateUtc)
                    && (endDateUtc == null || newer.CreationDateUtc <= endDateUtc)
                    && (newer.CreationDateUtc > other.CreationDateUtc
                        || (newer.CreationDateUtc == other.CreationDateUtc && newer.TermsOfUseVersionId > other.TermsOfUseVersionId))));

            // Both date bounds are inclusive.
            if (startDateUtc.HasValue)
                query = query.Where(st => st.CreationDateUtc >= startDateUtc);

            if (endDateUtc.HasValue)
                query = query.Where(st => st.CreationDateUtc <= endDateUtc);

            // Counted before Include and ordering, so the total reflects every filtered row, not
            // just the page.
            var count = await query.CountAsync();

            // ThenBy on Id breaks ties between rows created at the same moment, keeping Skip and
            // Take pages stable across requests.
            var pagedSort = query.Include(st => st.User).ThenInclude(u => u.Identifiers)
                .OrderBy(st => st.CreationDateUtc, searchParams.Order)
                .ThenBy(st => st.Id);

            var page = await pagedSort.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();

            // Other signed versions are looked up only when filtering by version or latest-only.
            // In the unfiltered list the map is empty, so every row gets an empty list.
            var userHistories = searchParams.VersionId != null || searchParams.LatestOnly
                ? await selectSignedVersionsByUserAsync(page.ConvertAll(st => st.UserId))
                : new Dictionary<Guid, List<int>>();

            var models = page.ConvertAll(st => mc.ToListItemModel(st, otherVersions(userHistories, st)));
            return new PaginatedSearchResponse<SignedTermsOfUseListItemModel>(models, count);
        }

        /// <summary>
        /// Returns the user's other signed versions, excluding the row's own. Example: the user
        /// signed 2, 3 and 5 and the row is version 3, giving [2, 5]. A user missing from the map
        /// gets an empty list.
        /// </summary>
        private static List<int> otherVersions(Dictionary<Guid, List<int>> signedVersionsByUser, SignedTermsOfUse signedTerms)
        {
            if (!signedVersionsByUser.TryGetValue(signedTerms.UserId, out var versions))
                return new List<int>();

            return versions.FindAll(v => v != signedTerms.TermsOfUseVersionId);
        }

        private async Task<Dictionary<Guid, List<int>>> selectSignedVersionsByUserAsync(List<Guid> userIds)
        {
            // No users on the page means no query.
            if (userIds.Count == 0)
                return new Dictionary<Guid, List<int>>();

            // Distinct on user and version pairs means a version signed more than once by the same
            // user appears once.
            var pairs = await dbContext.SignedTermsOfUse.AsNoTracking()
                .Where(st => userIds.Contains(st.UserId))
                .Select(st => new { st.UserId, st.TermsOfUseVersionId })
                .Distinct()
                .ToListAsync();

            // Grouped in memory, with each user's versions sorted in ascending order.
            return pairs.GroupBy(p => p.UserId)
                .ToDictionary(g => g.Key, g => g.Select(p => p.TermsOfUseVersionId).OrderBy(v => v).ToList());
        }

        /// <summary>
        /// Returns the details of a signed terms of use.
        /// </summary>
        public async Task<SignedTermsOfUseDetailsModel> GetSignedTermsDetailsAsync(Guid signedTermsId)
        {
            // Loads the row together with its user, the user's identifiers and its version. An
            // unknown id raises TermsOfUseNotFound.
            var signedTerms = await dbContext.SignedTermsOfUse.AsNoTracking()
                .Include(st => st.User).ThenInclude(u => u.Identifiers)
                .Include(st => st.TermsOfUseVersion)
                .FirstOrDefaultAsync(st => st.Id == signedTermsId)
                ?? throw exception.Api(ErrorCodes.TermsOfUseNotFound);

            // The user's complete acceptance history, newest first, including the row being
            // viewed.
            var history = await dbContext.SignedTermsOfUse.AsNoTracking()
                .Where(st => st.UserId == signedTerms.UserId)
                .OrderByDescending(st => st.CreationDateUtc)
                .ToListAsync();

            // Unlike the list view, this is not de-duplicated. A version the user signed twice
            // appears twice; only entries of the viewed row's version are dropped.
            var otherVersions = history
                .ConvertAll(h => h.TermsOfUseVersionId)
                .FindAll(v => v != signedTerms.TermsOfUseVersionId);

            var model = mc.FillModel(new SignedTermsOfUseDetailsModel(), signedTerms, otherVersions);
            model.VersionCreationDate = signedTerms.TermsOfUseVersion.CreationDate;
            // Each history item is built against the model already filled for the viewed row.
            model.History = history.ConvertAll(h => ModelConverter.ToHistoryItemModel(h, model));

            // Evidences and the certificate are optional. Read failures leave these fields null
            // and log a warning instead of failing the request.
            var evidences = await getSignedTermsEvidencesAsync(signedTerms);
            model.IpAddress = evidences?.IpAddress;
            // With no evidences the authentication types become an empty list rather than null.
            model.AuthenticationTypes = evidences?.AuthenticationTypes ?? new List<AuthenticationTypes>();
            // Electronic acceptances are signed with the system's electronic signature
            // certificate, so no signer certificate is read for them.
            model.Certificate = signedTerms.IsElectronic ? null : await getSignedTermsCertificateAsync(signedTerms);
            model.PreviewLocation = mc.ToSignedTermsPreviewLocation(signedTerms);

            return model;
        }

        private async Task<SignatureEvidencesModel> getSignedTermsEvidencesAsync(SignedTermsOfUse signedTerms)
        {
            // Rows saved without an evidences id return null without touching storage.
            if (string.IsNullOrEmpty(signedTerms.EvidencesStorageId))
                return null;

            try
            {
                // The stream is disposed when the method leaves, after Deserialize has read it.
                using var evidencesStream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.SignatureEvidences, signedTerms.EvidencesStorageId);
                if (evidencesStream == null)
                {
                    logger.LogWarning("Evidences blob {StorageId} of signed terms {SignedTermsId} not found", signedTerms.EvidencesStorageId, signedTerms.Id);
                    return null;
                }

                return SignatureEvidencesModel.Deserialize(evidencesStream);
            }
            catch (Exception ex)
            {
                // Any storage or parsing error is logged with the row id and turned into null.
                logger.LogWarning(ex, "Could not read the evidences of signed terms {SignedTermsId}", signedTerms.Id);
                return null;
            }
        }

        private async Task<SignedTermsOfUseCertificateModel> getSignedTermsCertificateAsync(SignedTermsOfUse signedTerms)
        {
            try
            {
                // Reads the signers embedded in the stored signed PDF.
                var signers = await signatureService.GetSignersAsync(BlobStorageFolders.SignedTermsOfUse, signedTerms.StorageId, "application/pdf");
                // Timestamp signers are skipped and the first remaining signer is shown. If none
                // remains, the result is null.
                var signer = signers.Find(s => !s.IsTimestamp);
                return signer == null ? null : mc.ToModel(signer);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Could not read the signature of signed terms {SignedTermsId}", signedTerms.Id);
                return null;
            }
        }

        /// <summary>
        /// Generates a ticket for downloading the PDF of a signed terms of use.
        /// </summary>
        public async Task<TicketModel> GenerateSignedTermsDownloadTicketAsync(Guid signedTermsId)
        {
            // Read without tracking, since only the event below is written.
            var signedTerms = await dbContext.SignedTermsOfUse.AsNoTracking()
                .FirstOrDefaultAsync(st => st.Id == signedTermsId)
                ?? throw exception.Api(ErrorCodes.TermsOfUseNotFound);

            // Existence is checked before the download event is added, so a missing file raises
            // TermsOfUseFileNotFound and records no event.
            bool exists = await blobStorage.ExistsAsync(BlobStorageFolders.SignedTermsOfUse, signedTerms.StorageId);
            if (!exists)
                throw exception.Api(ErrorCodes.TermsOfUseFileNotFound);

            // The event is keyed to the version id at root subscription scope, with the signed row
            // and user ids in its text.
            business.AddEntityEvent(EventTypes.TermsOfUseDownload, EntityTypes.SignedTermsOfUse,
                signedTerms.TermsOfUseVersionId, SubscriptionSpecifier.Root, $"SignedTermsOfUse: {signedTerms.Id}, User: {signedTerms.UserId}");
            // Saved before the ticket is returned, so the download event is stored even if the
            // client never uses the ticket.
            await dbContext.SaveChangesAsync();

            return mc.ToSignedTermsDownloadTicket(signedTerms);
        }

        /// <summary>
        /// Returns a list with the terms of use signed by the current user.
        /// </summary>
        public async Task<List<SignedTermsOfUseModel>> ListSignedTermsAsync()
        {
            var user = business.UserAgent();
            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();
            // All of the current user's acceptances, newest first, with their version and user
            // loaded.
            var signedTerms = await dbContext.SignedTermsOfUse
                .Include(st => st.TermsOfUseVersion)
                .Include(st => st.User)
                .Where(st => st.UserId == user.Id)
                .OrderByDescending(st => st.CreationDateUtc)
                .ToListAsync();

            // Every model starts out unflagged; at most one is flagged below.
            var models = signedTerms.ConvertAll(st => mc.ToModel(st, isCurrentVersionSignedByUser: false));

            // Only the newest acceptance can be marked as in use, and only if its version is the
            // current one. Example: rows for versions 5 then 4 with current version 5 mark the
            // first row; with current version 6 no row is marked.
            if (models.Count > 0)
            {
                var newerVersion = models.First();
                newerVersion.IsCurrentUsedVersion = newerVersion.VersionId == currentTerm.Id;
            }

            return models;
        }

        /// <summary>
        /// Creates a new version of the terms of use.
        /// </summary>
        public async Task CreateNewTermsOfUseAsync(Guid fileId)
        {
            // The uploading user is captured for the admin notification text.
            var user = business.UserAgent();

            // The uploaded file is copied, not moved, into the terms folder under the same id,
            // which becomes the version's StorageId.
            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, fileId.ToString(),
                                        BlobStorageFolders.TermsOfUse, fileId.ToString());

            var termsVersion = new TermsOfUseVersion { StorageId = fileId.ToString(), CreationDate = DateTimeOffset.Now };
            dbContext.TermsOfUseVersions.Add(termsVersion);
            // Saved first so termsVersion.Id exists before the event, the notifications and the
            // scheduled job use it.
            await dbContext.SaveChangesAsync();

            business.AddEvent(EventTypes.TermsOfUseUpdate, termsVersion);

            // Every user with the admin role gets a notification about the new version.
            var adminUsers = await userRepository.SelectByAdminRoleAsync();
            var adminNotifications = new List<Notification>();
            foreach (var admin in adminUsers)
            {
                // Each notification is built inside a culture context for that admin's
                // notification language, and the context is disposed before the next admin is
                // handled.
                using (generalConfig.Value.GetCultureInfo(admin.NotificationLanguage).CreateContext())
                {
                    var notification = await notificationRepository.CreateTermsOfUseUpdatedAdminNotificationAsync(
                        admin.Id, admin.EmailAddress, socialNameFormatter.GetDisplayName(admin.Name, admin.SocialName), socialNameFormatter.GetDisplayName(user), termsVersion.Id);
                    adminNotifications.Add(notification);
                }
            }
            // Notifications are saved before any job is enqueued, because each job receives a
            // notification id that exists only after the save.
            dbContext.Notifications.AddRange(adminNotifications);
            await dbContext.SaveChangesAsync();

            foreach (var notification in adminNotifications)
            {
                // Each admin's notification job is enqueued to run right away.
                jobScheduler.Enqueue<INotifyJob>(j => j.RunAsync(notification.Id, Hangfire.JobCancellationToken.Null, null));
            }

            // Computes the next 01:00 in the default time zone. At 14:30 today's 01:00 has passed,
            // so the run moves to 01:00 tomorrow; at 00:30 it runs at 01:00 today. Exactly 01:00
            // also moves to the next day.
            var now = timeService.GetDateNow().ToDefaultTimeZone(generalConfig);
            var nextRun = new DateTimeOffset(now.Year, now.Month, now.Day, 1, 0, 0, now.Offset);

            if (nextRun <= now)
                nextRun = nextRun.AddDays(1);

            // The scheduled job receives only the new version's id.
            jobScheduler.Schedule<INotifyJob>(j => j.RunCreateTermsOfUseNotificationJobsAsync(termsVersion.Id, Hangfire.JobCancellationToken.Null), nextRun);
        }

        /// <summary>
        /// Starts the signature process for accepting the current version of the terms of use.
        /// </summary>
        public async Task<StartSignatureResponse> StartSignatureAsync(TermsOfUseStartSignatureRequest request)
        {
            // Only the current version may be signed. A stale or unknown version id raises
            // TermsOfUseVersionNotFound.
            var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();
            if (currentTerm.Id != request.VersionId)
                throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);

            // Decoded here to read the identifier carried by the certificate.
            var certificate = CertificateUtilities.DecodePKCertificateExternal(request.Certificate, exception);
            var user = business.UserAgent();

            var defaultIdentifier = user.GetDefaultIdentifier();
            // The handler is chosen by the type of the user's default identifier, which may be
            // absent.
            var handler = identifierHandlerProvider.GetHandlerOfType(defaultIdentifier?.Type);
            var identifier = handler.GetIdentifierFromPkCertificate(certificate);

            // Exempts the user from the identifier match when the default identifier equals the
            // user's identifier and the handler trusts this certificate without one.
            bool identifierMatched =
                defaultIdentifier?.Value == user.Identifier &&
                handler.TrustsCertificateWithoutIdentifier(identifier);

            // The mismatch error is raised only if the user has an identifier, the exemption does
            // not apply and the certificate's identifier differs. A user with no identifier passes
            // with any certificate.
            if (!string.IsNullOrEmpty(user.Identifier) && !identifierMatched && identifier != user.Identifier)
                throw exception.Api(handler.MismatchErrorCode, new { certificateIdentifier = identifier, userIdentifier = user.Identifier });

            // Carries the version id through the signature process so that CompleteSignatureAsync
            // knows which version was signed.
            var callbackArguments = new SignatureCallbackArgument
            {
                TermsOfUseVersionId = request.VersionId,
            };
            var fileStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, currentTerm.StorageId);

            // The certificate is decoded again, and this instance is the one passed on to start
            // the signature.
            var certWithChain = CertificateUtilities.DecodePKCertificateExternal(request.Certificate, exception);
            return await signatureService.StartSignatureAsync(fileStream, "application/pdf", certWithChain, user,
                                                              null, null, callbackArguments);
        }

        /// <summary>
        /// Completes the signature process for accepting the current version of the terms of use.
        /// </summary>
        public async Task<CompleteSignatureResponse> CompleteSignatureAsync(CompleteSignatureRequest request, string ipAddress)
        {
            (CompleteSignatureResponse response, CompleteSignatureResponseDto dto) = await signatureService.CompleteSignatureAsync(request.Token, request.Signature, "application/pdf");
            // A failed completion is returned as it is, with no acceptance recorded and no cleanup
            // job enqueued.
            if (!response.Success)
                return response;

            // The version comes from the callback argument saved at start, not from the completion
            // request.
            var callbackArgument = dto.CallbackArgument;
            await completeAcceptTermsSignatureAsync(callbackArgument.TermsOfUseVersionId, dto.Content, request.Evidences, ipAddress);

            // Cleanup of the signature process data is enqueued only after the acceptance is
            // saved. If recording throws, this line is not reached.
            jobScheduler.Enqueue<IDeleteSignatureProcessJob>(j => j.RunAsync(request.Token, callbackArgument.TransferDataStorageId, Hangfire.JobCancellationToken.Null));

            return response;
        }

        public async Task HsmSignatureAsync(TermsOfUseHsmSignatureRequest request, string ipAddress)
        {
            // Same current-version check as the other signing paths.
            var term = await termsOfUseRepository.GetCurrentTermsVersionAsync();
            if (term.Id != request.VersionId)
                throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);

            // The HSM certificate is looked up by id, and the PIN from the request unlocks its
            // private key.
            var certificate = await certificateRepository.SelectByIdAsync(request.CertificateId);

            var certificateContent = await certificateService.GetHsmCertificateContentAsync(certificate);
            // Pairs the decoded certificate with the HSM private key so the server can sign on the
            // user's behalf.
            var certificateWithKey = new PKCertificateWithKey(PKCertificate.Decode(certificateContent), certificateService.GetHsmPrivateKey(certificate, request.HsmPin));

            var termsFileStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, term.StorageId);

            // Signs the current version's PDF with validation information written into the
            // signature.
            var signedFileDto = await signatureService.SignFileWithCertificateAsync(termsFileStream, "application/pdf",
                                                                                    writeValidationInfo: true, null,
                                                                                    certificateWithKey, business.UserAgent());

            await completeAcceptTermsSignatureAsync(term.Id, signedFileDto.SignedFile, request.Evidences, ipAddress);
        }

        public async Task ElectronicSignatureAsync(TermsOfUseElectronicSignatureRequest request, string ipAddress)
        {
            var term = await termsOfUseRepository.GetCurrentTermsVersionAsync();

            // Both the general electronic signature switch and the terms-specific switch must be
            // on; otherwise FeatureDisabled is raised.
            if (!electronicSignatureConfig.Value.Enabled || !electronicSignatureConfig.Value.EnableElectronicSignatureOfTermsOfUse)
                throw exception.Api(ErrorCodes.FeatureDisabled);

            if (term.Id != request.VersionId)
                throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);

            // Applied to the client's evidences before they are passed on, so the stored
            // geolocation follows the policy.
            business.ApplyElectronicSignatureGeolocationPolicy(request.Evidences);

            // The signing key here is the system's electronic signature certificate, not one owned
            // by the user.
            var eSignatureCertificate = await electronicSignatureCertificateService.GetCertificateAsync();

            var termsFileStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, term.StorageId);

            var signedFileDto = await signatureService.SignFileWithCertificateAsync(termsFileStream, "application/pdf",
                true, null, eSignatureCertificate, business.UserAgent(), null, true, null, null, null, null, null, null, false, false, false);

            // Marked electronic, which makes GetSignedTermsDetailsAsync skip reading a signer
            // certificate.
            await completeAcceptTermsSignatureAsync(term.Id, signedFileDto.SignedFile, request.Evidences, ipAddress, isElectronic: true);
        }

        private async Task completeAcceptTermsSignatureAsync(int termsVersionId, Stream signedFile, SignatureEvidencesFromClientModel clientEvidences, string ipAddress, bool isElectronic = false)
        {
            // The user's accepted version is changed before anything is stored; the single
            // SaveChangesAsync at the end writes it together with the new row and the event.
            var user = business.UserAgent();
            user.MostRecentAcceptedTermsOfUseVersionId = termsVersionId;

            // Combines what the server observed (IP address, HTTP user agent) with the client's
            // geolocation. Null client evidences leave geolocation null. The authentication type
            // is always the email address.
            var serverEvidences = new SignatureEvidencesModel
            {
                Version = signatureEvidencesVersionService.GetVersion(),
                Geolocation = clientEvidences?.Geolocation,
                IpAddress = ipAddress,
                UserAgent = RequestUserAgent.Get(httpContextAccessor.HttpContext),
                AuthenticationTypes = new List<AuthenticationTypes> { AuthenticationTypes.EmailAddress },
                AccountVerifiedEmail = user.EmailAddress
            };
            // The evidences file is stored first; its storage id and SHA-256 hash are kept on the
            // row so the file can be found and checked later.
            var (evidencesStorageId, evidencesSha256) = await documentService.SaveEvidencesFileAsync(serverEvidences, isConversionEnabled: true);
            // Each acceptance gets a fresh GUID as the storage id for its signed PDF.
            var signedTerm = new SignedTermsOfUse
            {
                StorageId = Guid.NewGuid().ToString(),
                UserId = user.Id,
                TermsOfUseVersionId = termsVersionId,
                CreationDate = DateTimeOffset.Now,
                IsElectronic = isElectronic,
                EvidencesStorageId = evidencesStorageId,
                EvidencesSha256 = evidencesSha256
            };
            await dbContext.SignedTermsOfUse.AddAsync(signedTerm);
            // The signed PDF is written before the database save. If that save throws, the catch
            // below enqueues deletion of this blob and rethrows the error.
            await blobStorage.PutAsync(BlobStorageFolders.SignedTermsOfUse, signedTerm.StorageId, signedFile);

            // The event is attached to the user's personal subscription.
            var subscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id);
            business.AddEvent(EventTypes.SignTerms, termsVersionId, subscription.Id, $"TermOfUseVersion: {termsVersionId}");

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
        /// Removes the consent of the current user for the latest version of the terms of use.
        /// </summary>
        public async Task RemoveConsentAsync()
        {
            // The previous version id is read before it is cleared, so the removal event can name
            // it.
            var user = business.UserAgent();
            var termOfUseVersionId = user.MostRecentAcceptedTermsOfUseVersionId;

            var subscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id);

            // A user with no recorded acceptance gets TermsOfUseUserNotConsented, and nothing is
            // changed.
            if (user.MostRecentAcceptedTermsOfUseVersionId is null)
                throw exception.Api(ErrorCodes.TermsOfUseUserNotConsented);

            user.MostRecentAcceptedTermsOfUseVersionId = null;

            // The event records the version whose consent was removed.
            business.AddEvent(EventTypes.SignTermsRemoval, termOfUseVersionId.Value, subscription.Id, $"TermOfUseVersion: {termOfUseVersionId}");

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the file with the specified version. If versionId is null, returns the latest version.
        /// </summary>
        public async Task<(Stream stream, string mimeType, string fileName)> GetTermsFileAsync(int? versionId)
        {
            // A null versionId selects the current version; otherwise the version is looked up by
            // id.
            var term = await (versionId.HasValue ?
                termsOfUseRepository.SelectVersionByIdAsync(versionId.Value) :
                termsOfUseRepository.GetCurrentTermsVersionAsync());

            // Applies both to an unknown id and to the case where no current version exists.
            if (term == null)
                throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);

            // The stream is returned open and not disposed here. A missing blob raises
            // TermsOfUseFileNotFound.
            var stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.TermsOfUse, term.StorageId.ToString())
                ?? throw exception.Api(ErrorCodes.TermsOfUseFileNotFound);

            // The download name is derived from the version id.
            return (stream, "application/pdf", TermsOfUseFileNames.ForVersion(term.Id));
        }

        /// <summary>
        /// Returns the PDF file of a signed terms of use.
        /// </summary>
        public async Task<(Stream stream, string mimeType, string fileName)> GetSignedTermFileAsync(Guid signedTermId)
        {
            // The user is loaded only so that their name can go into the file name.
            var signedTerms = await dbContext.SignedTermsOfUse.AsNoTracking()
                .Include(st => st.User)
                .FirstOrDefaultAsync(st => st.Id == signedTermId)
                ?? throw exception.Api(ErrorCodes.TermsOfUseNotFound);

            var stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.SignedTermsOfUse, signedTerms.StorageId)
                ?? throw exception.Api(ErrorCodes.TermsOfUseFileNotFound);

            // A row with no loaded user passes a null name to the file name builder.
            return (stream, "application/pdf", TermsOfUseFileNames.ForSignedTerms(signedTerms.TermsOfUseVersionId, signedTerms.User?.Name));
        }

        /// <summary>
        /// Checks if current user has accepted the most recent version of terms of use.
        /// </summary>
        public async Task<bool> UserHasAcceptedCurrentTermsAsync()
        {
            var user = business.UserAgent();
            var term = await termsOfUseRepository.GetCurrentTermsVersionAsync();
            // When no current version exists every user counts as having accepted; otherwise the
            // user's last accepted version id must equal the current one.
            return term is null || user.MostRecentAcceptedTermsOfUseVersionId == term.Id;
        }

        /// <summary>
        /// Signs the current terms of use for the current user with a certificate obtained from a trust service provider.
        /// </summary>
        public async Task<CompleteSignatureResponse> TspSignatureAsync(TermsOfUseTspSignatureRequest request, string ipAddress)
        {
            var term = await termsOfUseRepository.GetCurrentTermsVersionAsync();
            // Same current-version check as the other signing paths.
            if (term.Id != request.VersionId)
                throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);

            try
            {
                // Exchanges the provider's authorization code and state for a certificate with its
                // key; the other returned values are unused.
                var (certificateWithKey, _, _, _) = await signatureService.GetTspCertificateAsync(
                    request.Code,
                    request.State
                );

                var termsFileStream = await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, term.StorageId);

                var signedFileDto = await signatureService.SignFileWithCertificateAsync(termsFileStream, "application/pdf",
                    writeValidationInfo: true, null, certificateWithKey, business.UserAgent());

                // No client evidences are supplied on this path, so the stored geolocation is
                // null.
                await completeAcceptTermsSignatureAsync(term.Id, signedFileDto.SignedFile, null, ipAddress);

                return new CompleteSignatureResponse
                {
                    Success = true
                };

            }
            catch (ValidationException e)
            {
                // Only a ValidationException becomes a failed response carrying its validation
                // results; any other exception propagates to the caller.
                return new CompleteSignatureResponse
                {
                    Success = false,
                    ValidationResults = mc.ToModel(e.ValidationResults)
                };
            }
        }
    }
}
