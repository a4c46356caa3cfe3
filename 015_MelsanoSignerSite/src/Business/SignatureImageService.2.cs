/*
 * Manages signature images: images attached to certificates, each user's default image and a
 * subscription's default image. Image bytes live in blob storage, and SignatureImage rows hold the
 * storage id and MIME type. An upload is copied from the Uploads folder into SignatureImages under
 * the same storage id, then the metadata is updated and an event is recorded through
 * BusinessService. A user's default image is found through the DefaultSignatureImageId setting.
 * When a default is resolved, a subscription's image takes priority over the user's own. Requests
 * that carry a flow-action ticket are decoded first to find the user and the subscription.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Threading.Tasks;
using static Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Business
{
    public class SignatureImageService
    {
        /// <summary>
        /// Supplies the fallback pdf-stamp.png returned when there is no image.
        /// </summary>
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        /// <summary>
        /// Holds the image bytes by folder and storage id.
        /// </summary>
        private readonly BlobStorage blobStorage;
        private readonly BusinessService business;
        private readonly AppDbContext dbContext;
        private readonly SignatureImageRepository signatureImageRepository;
        /// <summary>
        /// Reads and writes the user's DefaultSignatureImageId setting.
        /// </summary>
        private readonly SettingService settingService;
        /// <summary>
        /// Used directly on delete to get the raw setting row so it can be removed.
        /// </summary>
        private readonly SettingRepository settingRepository;
        private readonly ModelConverter mc;
        /// <summary>
        /// Decodes flow-action tickets for the ticket-based default lookup.
        /// </summary>
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly FlowActionRepository flowActionRepository;
        private readonly FlowActionService flowActionService;

        private readonly SubscriptionService subscriptionService;

        public SignatureImageService(
            ICustomizableAssetLoader customizableAssetLoader,
            BlobStorage blobStorage, 
            BusinessService business,
            AppDbContext dbContext,
            SignatureImageRepository signatureImageRepository,
            SettingService settingService,
            SettingRepository settingRepository,
            ModelConverter mc,
            IFlowActionTicketProvider flowActionTicketProvider,
            FlowActionRepository flowActionRepository,
            FlowActionService flowActionService,
            SubscriptionService subscriptionService)
        {
            this.customizableAssetLoader = customizableAssetLoader;
            this.blobStorage = blobStorage;
            this.business = business;
            this.dbContext = dbContext;
            this.signatureImageRepository = signatureImageRepository;
            this.settingService = settingService;
            this.settingRepository = settingRepository;
            this.mc = mc;
            this.flowActionTicketProvider = flowActionTicketProvider;
            this.flowActionRepository = flowActionRepository;
            this.flowActionService = flowActionService;
            this.subscriptionService = subscriptionService;
        }

        /// <summary>
        /// Returns the bytes and the MIME type. A null image yields the fallback asset instead of
        /// an error, so callers still get an image.
        /// </summary>
        public async Task<(byte[], string)> GetImageAsync(SignatureImage signatureImage)
        {
            if (signatureImage == null)
                return await this.customizableAssetLoader.GetRequiredAssetAsync("pdf-stamp.png");

            byte[] imageBytes = await this.blobStorage.GetAsync(BlobStorageFolders.SignatureImages, signatureImage.ImageStorageId);
            
            return (imageBytes, signatureImage.MimeType);
        }

        /// <summary>
        /// Replaces the file, Name and MimeType only when request.ImageStorageId is set; otherwise
        /// only the two display flags change. The blob is copied from Uploads under the same id, so
        /// the image's storage id becomes the upload id. Nothing is saved here; callers commit.
        /// </summary>
        private async Task updateImageAsync(SignatureImage image, SignatureImageUpdateRequest request, bool userImage = false)
        {
            string oldStorageId = null;

            if (request.ImageStorageId != null)
            {
                // Captured before it is overwritten so the event can name the previous storage id.
                oldStorageId = image.ImageStorageId;

                await this.blobStorage.CopyAsync(
                    BlobStorageFolders.Uploads, request.ImageStorageId,
                    BlobStorageFolders.SignatureImages, request.ImageStorageId
                );

                image.Name = request.Name;
                image.ImageStorageId = request.ImageStorageId;
                image.MimeType = request.MimeType;
            }

            image.ShowSignerInformation = request.ShowSignerInformation;
            image.AlignTextOnMiddle = request.AlignTextOnMiddle;

            // userImage selects the event type for default user images versus certificate images.
            // The old id is added to the event only when the file was replaced.
            EventTypes eventType = userImage ? EventTypes.UserImageChanged : EventTypes.CertificateImageChanged;
            this.business.AddEvent(eventType, image, oldStorageId != null ? "Old StorageId: " + oldStorageId : null);
        }

        /// <summary>
        /// On the first update, creates an image row for the user and attaches it to the
        /// certificate. Then applies the request and saves at once.
        /// </summary>
        public async Task<CertificateUser> UpdateCertificateImageAsync(CertificateUser cert, SignatureImageUpdateRequest request, User user)
        {
            cert.SignatureImage = cert.SignatureImage ?? this.signatureImageRepository.Create(user.Id);

            await updateImageAsync(cert.SignatureImage, request);

            await this.dbContext.SaveChangesAsync();

            return cert;
        }

        /// <summary>
        /// Removes the linked image row and clears both the foreign key and the navigation before
        /// saving. A certificate without an image still goes through the save. SignatureImage must
        /// be loaded whenever SignatureImageId is set, because its storage id is read for the
        /// event.
        /// </summary>
        public async Task DeleteCertificateImageAsync(CertificateUser certificate)
        {
            if (certificate.SignatureImageId != null)
            {
                this.business.AddEvent(EventTypes.CertificateImageDeleted, certificate.SignatureImage,
                    "StorageId: " + certificate.SignatureImage.ImageStorageId);
                this.dbContext.SignatureImages.Remove(certificate.SignatureImage);
            }

            certificate.SignatureImageId = null;
            certificate.SignatureImage = null;

            await this.dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Reads the setting with user.Id as the agent and loads the row it names. Returns null
        /// when the setting is missing or empty. A stored value that is not a Guid makes new Guid
        /// throw.
        /// </summary>
        public async Task<SignatureImage> GetDefaultSignatureImageAsync(User user)
        {
            var signatureImageIdString = await this.settingService.GetValueAsync(Constants.Settings.DefaultSignatureImageId, user.Id);

            if (string.IsNullOrEmpty(signatureImageIdString))
                return null;

            var signatureImage = await this.signatureImageRepository.SelectByIdAsync(new Guid(signatureImageIdString), true);

            return signatureImage;
        }
        /// <summary>
        /// Returns the subscription's image when subscriptionId is given and that subscription has
        /// one. Otherwise returns the user's default converted to a model, or null when neither
        /// exists.
        /// </summary>
        public async Task<SignatureImageModel> GetDefaultSignatureImageModelAsync(User user, Guid? subscriptionId = null)
        {
            SignatureImageModel defaultSignatureImage = await GetSubscriptionSignatureImageModelAsync(subscriptionId);
            if (defaultSignatureImage != null)
            {
                return defaultSignatureImage;
            }

            SignatureImage result = await GetDefaultSignatureImageAsync(user);

            if (result == null)
                return null;

            return mc.ToModel(result);
        }

        /// <summary>
        /// Returns null for a null subscriptionId without querying.
        /// </summary>
        public async Task<SignatureImageModel> GetSubscriptionSignatureImageModelAsync(Guid? subscriptionId)
        {
            if (subscriptionId.HasValue)
            {
                var defaultSignatureImageSetting = await subscriptionService.GetDefaultSignatureImageAsync(subscriptionId);
                if (defaultSignatureImageSetting != null)
                {
                    return mc.ToModel(defaultSignatureImageSetting, subscriptionId);
                }
            }

            return null;
        }

        /// <summary>
        /// Decodes the ticket with expired tickets allowed. Any decode failure returns null instead
        /// of throwing. The acting user of the flow action and the subscription of its document
        /// then go into the normal default lookup.
        /// </summary>
        public async Task<SignatureImageModel> GetDefaultSignatureImageModelAsync(UserSignatureImageTicketFromFlowActionTicketRequest request)
        {
            FlowActionTicketDto ticketData;

            try
            {
                ticketData = await this.flowActionTicketProvider.DecodeAsync(request.FlowActionTicket, canBeExpired: true);
            }
            catch
            {
                return null;
            }

            var flowAction = await this.flowActionRepository.SelectByIdAsync(ticketData.FlowActionId, true, false);
            // The ticket's RuleUserId decides which user of the flow action is used.
            var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

            return await this.GetDefaultSignatureImageModelAsync(user, flowAction.Document.SubscriptionId);
        }

        /// <summary>
        /// Reuses the current default image if the setting points to one. Otherwise creates a row
        /// and stores its id in the setting before applying the request. SettingService only stages
        /// the setting, so the image and the setting are committed together: by the save here, or
        /// by the caller when saveChanges is false.
        /// </summary>
        public async Task<SignatureImage> SetDefaultSignatureImageAsync(SignatureImageUpdateRequest request, User user, bool saveChanges = true)
        {
            var image = await this.GetDefaultSignatureImageAsync(user);

            if (image == null)
            {
                image = this.signatureImageRepository.Create(user.Id);
                await this.settingService.SetSettingAsync(Constants.Settings.DefaultSignatureImageId, image.Id.ToString(), user.Id);
            }

            await updateImageAsync(image, request, true);

            if (saveChanges)
                await this.dbContext.SaveChangesAsync();

            return image;
        }

        /// <summary>
        /// Returns without saving when the user has no setting. Otherwise removes the referenced
        /// image if it exists, then removes the setting itself, all in one save. An empty value or
        /// a missing image still removes the setting.
        /// </summary>
        public async Task DeleteDefaultSignatureImageAsync(User user)
        {
            var setting = await this.settingRepository.SelectByKeyAsync(Constants.Settings.DefaultSignatureImageId.Key, user.Id);

            if (setting == null)
                return;

            if (!string.IsNullOrEmpty(setting.Value))
            {
                var signatureImage = await this.signatureImageRepository.SelectByIdAsync(new Guid(setting.Value), false);

                if (signatureImage != null)
                {
                    this.business.AddEvent(EventTypes.UserImageDeleted, signatureImage, "StorageId: " + signatureImage.ImageStorageId);
                    this.dbContext.SignatureImages.Remove(signatureImage);
                }
            }

            this.dbContext.Settings.Remove(setting);
            await this.dbContext.SaveChangesAsync();
        }
    }
}
