/*
 * Looks up biometric identification document records through the EF Core context and reads each
 * record's JSON payload from bio data storage, keyed by the record's Id. The lookups load the
 * related Subject with the record. AddAsync only stages the entity, so the caller must save the
 * context for it to persist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services.Bio
{
    /// <summary>
    /// Init-only holder for a face comparison outcome; its level and image statuses are nullable,
    /// so they can be left unset.
    /// </summary>
    public sealed class FaceMatchResult
    {
        public bool WasProcessed { get; init; }
        public bool Success { get; init; }
        public int? MatchLevel { get; init; }
        public ImageProcessingStatusEnumInt? ReferenceImageStatus { get; init; }
        public ImageProcessingStatusEnumInt? ProbeImageStatus { get; init; }
    }

    public class BioIdentificationDocumentsRepository
    {
        private AppDbContext _dbContext;
        private BioDataStorage _storage;

        public BioIdentificationDocumentsRepository(AppDbContext dbContext, BioDataStorage bioDataStorage)
        {
            _dbContext = dbContext;
            _storage = bioDataStorage;
        }

        /// <summary>
        /// Only starts tracking the entity; nothing is written until the context saves.
        /// </summary>
        public async Task AddAsync(BioIdentificationDocument bioIdentificationDocument)
        {
            await _dbContext.BioIdentificationDocuments.AddAsync(bioIdentificationDocument);
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public async Task<BioIdentificationDocument> GetByIdAsync(Guid id)
        {
            var bioIdentificationDocument = await _dbContext.BioIdentificationDocuments
                .Include(bid => bid.Subject)
                .Where(bid => bid.Id == id)
                .FirstOrDefaultAsync();

            return bioIdentificationDocument;
        }

        /// <summary>
        /// Throws a plain Exception naming the id where GetByIdAsync would return null.
        /// </summary>
        public async Task<BioIdentificationDocument> GetRequiredByIdAsync(Guid id)
        {
            var bioIdentificationDocument = await GetByIdAsync(id);
            return bioIdentificationDocument ?? throw new Exception($"BioIdentificationDocument not found: {id}");
        }

        /// <summary>
        /// The key is the document Id in Guid string form, so the payload must have been stored
        /// under that same key.
        /// </summary>
        public async Task<BioIdentificationDocumentStorageData> GetDocumentDataAsync(BioIdentificationDocument document)
        {
            var documentData = await _storage.GetAsJsonAsync<BioIdentificationDocumentStorageData>(
                BlobStorageFolders.BioIdentificationDocuments,
                document.Id.ToString()
            );

            return documentData;
        }
    }
}
