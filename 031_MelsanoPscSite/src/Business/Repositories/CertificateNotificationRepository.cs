/*
 * Creates, expires and looks up certificate notifications held in the EF Core context. Both create
 * methods build a notification, add it to the context, and may ask NotificationRepository for push
 * notification records without saving. They then save only when saveChanges is true, and enqueue
 * one push job per record after that step. When saveChanges is false, the caller must save the
 * tracked changes. The pending-signature path also creates a linked PendingSignature and may
 * upload a document to blob storage first. All lookups start from one shared query and are scoped
 * by certificate id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Psc.Api;
using Melsano.Psc.Api.CertificateNotifications;
using Melsano.Psc.Api.PendingSignatures;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Jobs;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Services;
using Newtonsoft.Json;
using RT.Comb;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Business.Repositories {

    public class CertificateNotificationRepository {

        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly NotificationRepository notificationRepository;
        private readonly IOptions<FirebaseConfig> firebaseConfig;
        private readonly IJobScheduler jobScheduler;
        private readonly BlobStorage blobStorage;
        private readonly ICombProvider combProvider;

        public CertificateNotificationRepository(AppDbContext dbContext, ExceptionBuilder exception, NotificationRepository notificationRepository, IOptions<FirebaseConfig> firebaseConfig, IJobScheduler jobScheduler, BlobStorage blobStorage, ICombProvider combProvider) {
            this.dbContext = dbContext;
            this.exception = exception;
            this.notificationRepository = notificationRepository;
            this.firebaseConfig = firebaseConfig;
            this.jobScheduler = jobScheduler;
            this.blobStorage = blobStorage;
            this.combProvider = combProvider;
        }

        /// <summary>
        /// Name, Description and the display fields are stored as JSON text produced by
        /// JsonConvert, so a plain string is stored with its quotes. The PendingSignature id comes
        /// from the comb provider, so it is known before saving and can be copied into ActionId
        /// below.
        /// </summary>
        public async Task<PendingSignature> CreatePendingSignatureNotificationAsync(Certificate certificate, PendingSignatureData pendingSignatureData, bool saveChanges = true) {
            CertificateNotification certificateNotification = new CertificateNotification {
                Certificate = certificate,
                Name = JsonConvert.SerializeObject(pendingSignatureData.Name),
                Details = JsonConvert.SerializeObject(pendingSignatureData.Description),
                Status = CertificateNotificationStatus.Sent,
                ExpirationDate = pendingSignatureData.ExpirationDate
            };
            PendingSignature pendingSignature = new PendingSignature {
                Id = this.combProvider.Create(),
                CertificateNotification = certificateNotification,
                HashToBeSigned = pendingSignatureData.HashToBeSigned,
                DetailsCard = JsonConvert.SerializeObject(pendingSignatureData.DetailsCard),
                DisplayIntroductionText = JsonConvert.SerializeObject(pendingSignatureData.IntroductionText),
                DisplaySuccessMessage = JsonConvert.SerializeObject(pendingSignatureData.SuccessMessage)
            };
            // The document bytes are uploaded before anything is saved to the database. The blob
            // key is the string form of a new comb Guid, and the entity keeps only that id and the
            // content type.
            if (pendingSignatureData.Document != null) {
                Guid documentContentBlobId = this.combProvider.Create();
                await blobStorage.PutAsync(BlobStorageFolders.PendingSignatureDocuments, documentContentBlobId.ToString(), pendingSignatureData.Document.Content);
                pendingSignature.DocumentContentBlobId = documentContentBlobId;
                pendingSignature.DocumentContentType = pendingSignatureData.Document.ContentType;
            }

            // The property is read only to trigger its NotSupportedException, which is turned into
            // an API error. This happens before either entity is added to the context, so a
            // failure leaves the context unchanged.
            try {
                var _ = pendingSignature.DigestAlgorithm;
            } catch (NotSupportedException e) {
                throw exception.Api(e, ErrorCodes.PendingSignatures_UnsupportedSignatureDigestAlgorithm);
            }

            // The notification points to its action by id and type, with no navigation property,
            // so ActionId must equal the PendingSignature id set above.
            certificateNotification.ActionId = pendingSignature.Id;
            certificateNotification.ActionType = CertificateNotificationActionTypes.PendingSignature;

            dbContext.PendingSignatures.Add(pendingSignature);
            dbContext.CertificateNotifications.Add(certificateNotification);

            // The list starts empty, so when push is disabled in the Firebase config the enqueue
            // loop does nothing.
            List<Notification> notifications = new List<Notification>();
            if (firebaseConfig.Value.CreatePushNotificationForPendingSignatures()) {
                // Passing saveChanges false lets the push records be saved by the same SaveChanges
                // call as the notification.
                notifications = await notificationRepository.CreatePushNotificationsAsync(certificateNotification, saveChanges: false);
            }
            if (saveChanges) {
                await dbContext.SaveChangesAsync();
            }
            // Jobs are enqueued with the record ids only after the save step. When saveChanges is
            // true, those records are already stored when the jobs are queued.
            foreach (Notification notification in notifications) {
                SendPushNotificationJob.Enqueue(jobScheduler, notification.Id);
            }

            return pendingSignature;
        }

        /// <summary>
        /// Follows the same flow as the pending-signature method but has no linked action, which is
        /// why ActionType is None. Push records are created only if the certificate-reminder
        /// setting is enabled.
        /// </summary>
        public async Task<CertificateNotification> CreateReminderNotificationAsync(Certificate certificate, CertificateNotificationData certificateNotificationData, bool saveChanges = true) {
            CertificateNotification certificateNotification = new CertificateNotification {
                Certificate = certificate,
                Name = JsonConvert.SerializeObject(certificateNotificationData.Name),
                Details = JsonConvert.SerializeObject(certificateNotificationData.Description),
                Status = CertificateNotificationStatus.Sent,
                ExpirationDate = certificateNotificationData.ExpirationDate,
                ActionType = CertificateNotificationActionTypes.None
            };

            dbContext.CertificateNotifications.Add(certificateNotification);

            List<Notification> notifications = new List<Notification>();
            if (firebaseConfig.Value.CreatePushNotificationForCertificateReminders()) {
                notifications = await notificationRepository.CreatePushNotificationsAsync(certificateNotification, saveChanges: false);
            }

            if (saveChanges) {
                await dbContext.SaveChangesAsync();
            }
            foreach (Notification notification in notifications) {
                SendPushNotificationJob.Enqueue(jobScheduler, notification.Id);
            }

            return certificateNotification;
        }

        /// <summary>
        /// Only the status changes. With saveChanges false, the change stays tracked in the context
        /// until the caller saves.
        /// </summary>
        public async Task UpdateExpiredNotificationAsync(CertificateNotification certificateNotification, bool saveChanges = true) {
            certificateNotification.Status = CertificateNotificationStatus.Expired;
            if (saveChanges) {
                await dbContext.SaveChangesAsync();
            }
        } 

        /// <summary>
        /// Base query shared by every lookup below, so a filter added here applies to all of them.
        /// </summary>
        private IQueryable<CertificateNotification> selectCertificateNotifications ()
		{
            return dbContext.CertificateNotifications.AsQueryable();
        }

        public async Task<List<CertificateNotification>> SelectByCertificateIdAsync(Guid certificateId) {
            var certificateNotifications = await selectCertificateNotifications().Where(cn => cn.CertificateId == certificateId).ToListAsync();

            return certificateNotifications;
        }

        public async Task<List<CertificateNotification>> SelectByCertificateIdAndStatusAsync(Guid certificateId, CertificateNotificationStatus status) {
            var certificateNotifications = await selectCertificateNotifications().Where(cn => cn.CertificateId == certificateId && cn.Status == status).ToListAsync();

            return certificateNotifications;
        }

        /// <summary>
        /// Matching on both ids means a notification that exists under another certificate gives
        /// null, the same as an unknown id.
        /// </summary>
        public async Task<CertificateNotification> SelectByIdAndCertificateIdAsync(Guid id, Guid certificateId) {
            var certificateNotification = await selectCertificateNotifications()
                .Where(cn => cn.Id == id && cn.CertificateId == certificateId)
                .FirstOrDefaultAsync();
            return certificateNotification;
        }

        /// <summary>
        /// Wraps the lookup above and turns its null result into the
        /// CertificateNotificationNotFound API error, so callers never receive null.
        /// </summary>
        public async Task<CertificateNotification> SelectByIdAndCertificateIdRequiredAsync(Guid id, Guid certificateId) {
            var certificateNotification = await SelectByIdAndCertificateIdAsync(id, certificateId);
            if (null == certificateNotification) {
                throw exception.Api(ErrorCodes.CertificateNotifications_CertificateNotificationNotFound);
            }
            return certificateNotification;
        }
    }
}
