/*
 * Keeps one initials image per user. Uploads are copied into the SignatureInitialsImages blob
 * folder, the user's SignatureInitialsImageId points at the row, and reads return the bytes with
 * the stored MIME type. Updates and deletes record events through BusinessService and persist
 * through AppDbContext.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public class SignatureInitialsImageService
    {
        private readonly AppDbContext dbContext;
        private readonly BlobStorage blobStorage;
        private readonly BusinessService business;
        private readonly SignatureInitialsImageRepository signatureInitialsImageRepository;

        public SignatureInitialsImageService(
            AppDbContext dbContext,
            BlobStorage blobStorage,
            BusinessService business,
            SignatureInitialsImageRepository signatureInitialsImageRepository)
        {
            this.dbContext = dbContext;
            this.blobStorage = blobStorage;
            this.business = business;
            this.signatureInitialsImageRepository = signatureInitialsImageRepository;
        }

        /// <summary>
        /// Reuses the user's existing row or creates one. The file is always replaced from
        /// request.ImageStorageId and the row is linked to the user. With saveChanges set to false,
        /// the caller commits together with its other changes.
        /// </summary>
        public async Task UpdateAsync(SignatureInitialsImagePostRequest request, User user, bool saveChanges = true)
        {
            var image = await this.signatureInitialsImageRepository.SelectByIdAsync(user.SignatureInitialsImageId);

            if (image == null)
                image = this.signatureInitialsImageRepository.Create();

            // Read before it is overwritten. When the row has no storage id yet, the event carries
            // no text.
            var oldStorageId = image.ImageStorageId;

            await this.blobStorage.CopyAsync(
                BlobStorageFolders.Uploads, request.ImageStorageId,
                BlobStorageFolders.SignatureInitialsImages, request.ImageStorageId
            );

            image.ImageStorageId = request.ImageStorageId;
            image.MimeType = request.MimeType;
            user.SignatureInitialsImageId = image.Id;

            this.business.AddEvent(EventTypes.UserInitialsImageChanged, image, oldStorageId != null ? "Old StorageId: " + oldStorageId : null);

            if (saveChanges)
                await this.dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// First throws InvalidOperationException when no row has this id, and the query runs
        /// synchronously.
        /// </summary>
        public async Task<(byte[], string)> GetImageAsync(Guid signatureInitialsImageId)
        {
            var signatureInitialsImage = this.dbContext.SignatureInitialsImages.First(si => si.Id == signatureInitialsImageId);

            return await GetImageAsync(signatureInitialsImage);
        }

        public async Task<(byte[], string)> GetImageAsync(SignatureInitialsImage signatureInitialsImage)
        {
            byte[] imageBytes = await this.blobStorage.GetAsync(BlobStorageFolders.SignatureInitialsImages, signatureInitialsImage.ImageStorageId);

            return (imageBytes, signatureInitialsImage.MimeType);
        }

        /// <summary>
        /// Does nothing when no image is linked. Otherwise removes the row if it still exists, then
        /// saves.
        /// </summary>
        public async Task DeleteAsync(User user)
        {
            if (user.SignatureInitialsImageId == null)
                return;

            var image = await this.signatureInitialsImageRepository.SelectByIdAsync(user.SignatureInitialsImageId);

            if (image != null)
            {
                this.business.AddEvent(EventTypes.UserInitialsImageDeleted, image, "StorageId: " + image.ImageStorageId);
                this.dbContext.SignatureInitialsImages.Remove(image);
            }

            // The user's SignatureInitialsImageId is cleared in the same save.
            user.SignatureInitialsImageId = null;
            await this.dbContext.SaveChangesAsync();
        }
    }
}
