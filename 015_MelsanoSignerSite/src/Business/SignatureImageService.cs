/*
 * Manages signature images attached either to a certificate or to a user as their default: the
 * image bytes are in blob storage and the metadata in SignatureImage rows. A user's default is
 * linked through the DefaultSignatureImageId setting, which holds the image id as text, so
 * reading, setting and deleting the default go through SettingService or SettingRepository. When a
 * subscription defines an organization image, it is preferred over the user's default. Updates
 * copy the uploaded blob into the signature-images folder and queue events. The public methods
 * then save the context, except that SetDefaultSignatureImageAsync leaves saving to the caller
 * when saveChanges is false.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Business
{
    public class SignatureImageService
    {

        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly BlobStorage blobStorage;
        private readonly BusinessService business;
        private readonly AppDbContext dbContext;
        private readonly SignatureImageRepository signatureImageRepository;
        private readonly SettingService settingService;
        private readonly SettingRepository settingRepository;
        private readonly ModelConverter mc;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly FlowActionRepository flowActionRepository;
        private readonly FlowActionService flowActionService;
        private readonly SubscriptionService subscriptionService;

        public SignatureImageService(ICustomizableAssetLoader customizableAssetLoader,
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
        /// With no image, returns the bundled "pdf-stamp.png" asset and its mime type. Otherwise
        /// reads the blob by storage id and pairs it with the stored mime type.
        /// </summary>
        public async Task<(byte[] content, string mimeType)> GetImageAsync(SignatureImage? signatureImage)
        {
            if (signatureImage == null)
            {
                return await customizableAssetLoader.GetRequiredAssetAsync("pdf-stamp.png");
            }

            var content = await blobStorage.GetAsync(BlobStorageFolders.SignatureImages, signatureImage.ImageStorageId);
            return (content, signatureImage.MimeType);
        }

        /// <summary>
        /// Content, name and mime type change only when the request carries a new storage id. The
        /// display flags are overwritten on every call. The previous storage id is recorded in the
        /// event text.
        /// </summary>
        private async Task updateImageAsync(SignatureImage image, SignatureImageUpdateRequest request, bool userImage = false)
        {
            string oldStorageId = null;

            if (request.ImageStorageId != null)
            {
                oldStorageId = image.ImageStorageId;

                // The blob is copied from the uploads folder under the same id before any field
                // changes, so if the copy throws, the entity is left unchanged.
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.ImageStorageId, BlobStorageFolders.SignatureImages,
                    request.ImageStorageId);

                image.Name = request.Name;
                image.ImageStorageId = request.ImageStorageId;
                image.MimeType = request.MimeType;
            }

            image.ShowSignerInformation = request.ShowSignerInformation;
            image.AlignTextOnMiddle = request.AlignTextOnMiddle;

            var eventType = userImage ? EventTypes.UserSignatureImageChanged : EventTypes.SignatureImageChanged;
            business.AddEvent(eventType, image, oldStorageId != null ? "Old StorageId: " + oldStorageId : null);
        }

        /// <summary>
        /// A certificate without an image gets a new one owned by the user before the update, then
        /// the change is saved.
        /// </summary>
        public async Task<CertificateUser> UpdateCertificateImageAsync(CertificateUser cert, SignatureImageUpdateRequest request,
            User user)
        {
            cert.SignatureImage = cert.SignatureImage ?? signatureImageRepository.Create(user.Id);
            await updateImageAsync(cert.SignatureImage, request, false);

            await dbContext.SaveChangesAsync();
            return cert;
        }

        /// <summary>
        /// Expects SignatureImage to be loaded whenever SignatureImageId has a value, because its
        /// storage id goes into the event.
        /// </summary>
        public async Task DeleteCertificateImageAsync(CertificateUser certificate)
        {
            if (certificate.SignatureImageId.HasValue)
            {
                business.AddEvent(EventTypes.CertificateSignatureImageDeleted, certificate.SignatureImage,
                    "StorageId: " + certificate.SignatureImage.ImageStorageId);
                dbContext.SignatureImages.Remove(certificate.SignatureImage);
            }

            // Both the foreign key and the navigation are cleared so the certificate no longer
            // points at the removed row. The save runs even when no image was linked.
            certificate.SignatureImageId = null;
            certificate.SignatureImage = null;

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// The setting is read with the user's id as agent. An empty value means no default; text
        /// that is not a valid Guid makes the Guid constructor throw.
        /// </summary>
        public async Task<SignatureImage?> GetDefaultSignatureImageAsync(User user)
        {
            var strId = await settingService.GetValueAsync(Melsano.Signer.Site.Classes.Constants.Settings.DefaultSignatureImageId, user.Id);
            if (string.IsNullOrEmpty(strId))
                return null;

            return await signatureImageRepository.SelectByIdAsync(new Guid(strId), true);
        }

        /// <summary>
        /// An organization image for the subscription wins; only without one is the user's own
        /// default used.
        /// </summary>
        public async Task<SignatureImageModel?> GetDefaultSignatureImageModelAsync(User user, Guid? subscriptionId = null)
        {
            var organizationImageModel = await GetSubscriptionSignatureImageModelAsync(subscriptionId);
            if (organizationImageModel != null)
                return organizationImageModel;

            var image = await GetDefaultSignatureImageAsync(user);
            return image is not null ? mc.ToModel(image) : null;
        }

        /// <summary>
        /// The subscription service also says whether the signer may customize the image, and that
        /// flag is copied onto the returned model.
        /// </summary>
        public async Task<SignatureImageModel?> GetSubscriptionSignatureImageModelAsync(Guid? subscriptionId)
        {
            if (subscriptionId.HasValue)
            {
                var (organizationImage, canUserCustomize) = await subscriptionService.GetOrganizationSignatureImageAsync(subscriptionId);
                if (organizationImage != null)
                {
                    var organizationImageModel = mc.ToModel(organizationImage, subscriptionId);
                    organizationImageModel.AllowSignerCustomization = canUserCustomize;
                    return organizationImageModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Any failure to decode the ticket yields null instead of an error. The image then comes
        /// from the action's user, who may differ from the logged-in user, and from the document's
        /// subscription.
        /// </summary>
        public async Task<SignatureImageModel?> GetDefaultSignatureImageModelAsync(UserSignatureImageTicketFromFlowActionTicketRequest request)
        {
            FlowActionDto.FlowActionTicketDto ticketData;
            try
            {
                ticketData = await flowActionTicketProvider.DecodeFlowActionTicketForFlowActionAsync(request.FlowActionTicket, request.FlowActionId);
            }
            catch
            {
                return null;
            }
            //ticket has flow action
            var action = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId);

            //user logged might not be the same user that is signing
            var user = flowActionService.GetActionUser(action, ticketData.RuleUserId);

            return await GetDefaultSignatureImageModelAsync(user, action.Document.SubscriptionId);
        }

        /// <summary>
        /// When the user has no default image, or the setting points to an image that no longer
        /// exists, a new image is created and the setting is pointed at it. SetSettingAsync does
        /// not save, so with saveChanges false the caller must save to persist both the image and
        /// the setting.
        /// </summary>
        public async Task<SignatureImage> SetDefaultSignatureImageAsync(SignatureImageUpdateRequest request, User user, bool saveChanges = true)
        {
            var image = await GetDefaultSignatureImageAsync(user);
            if (image == null)
            {
                image = signatureImageRepository.Create(user.Id);
                await settingService.SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.DefaultSignatureImageId, image.Id.ToString(), user.Id);
            }

            await updateImageAsync(image, request, true);

            if (saveChanges)
                await dbContext.SaveChangesAsync();

            return image;
        }

        /// <summary>
        /// Removes the referenced image if it still exists, then always removes the setting row
        /// itself. Removing the row directly on the context queues no setting-changed event; only
        /// the image deletion is logged.
        /// </summary>
        public async Task DeleteDefaultSignatureImageAsync(User user)
        {
            var setting = await settingRepository.SelectByKeyAsync(Melsano.Signer.Site.Classes.Constants.Settings.DefaultSignatureImageId.Key, user.Id);
            if (setting == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(setting.Value))
            {
                var image = await signatureImageRepository.SelectByIdAsync(new Guid(setting.Value), false);
                if (image is not null)
                {
                    business.AddEvent(EventTypes.DefaultSignatureImageDeleted, image, "StorageId: " + image.ImageStorageId);
                    dbContext.SignatureImages.Remove(image);
                }
            }
            dbContext.Settings.Remove(setting);

            await dbContext.SaveChangesAsync();
        }
    }
}
