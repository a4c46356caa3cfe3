/*
 * Stores and loads biometric identification documents, with their metadata in the Entity Framework
 * context and their content as JSON in blob storage. The database row's Id is also the blob name,
 * so both halves of a document are reached through the same Guid.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RT.Comb;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio {
	public class BioDocumentsRepository {

        private AppDbContext dbContext;
        private BioDataStorage bioDataStorage;

        public BioDocumentsRepository(AppDbContext dbContext, BioDataStorage bioDataStorage) {
			this.dbContext = dbContext;
            this.bioDataStorage = bioDataStorage;
        }

        public async Task AddAsync(BioIdentificationDocument bioIdentificationDocument) {
            // Only stages the entity in the context; nothing reaches the database until the shared
            // context is saved.
            await this.dbContext.BioIdentificationDocuments.AddAsync(bioIdentificationDocument);
        }

        public async Task<BioIdentificationDocument?> GetByIdAsync(Guid id) {
            // Eagerly loads Subject and CurrentOf so callers can follow them without further
            // queries; yields null when no row has this id.
            return await this.dbContext.BioIdentificationDocuments
                .Include(bid => bid.Subject)
                .Include(bid => bid.CurrentOf)
                .Where(bid => bid.Id == id)
                .FirstOrDefaultAsync();
        }

        public async Task<BioIdentificationDocument> GetRequiredByIdAsync(Guid id) {
            // Turns a missing document into a plain Exception whose message names the id.
            return await GetByIdAsync(id) ?? throw new Exception($"{nameof(BioIdentificationDocument)} not found: {id}");
        }

        public async Task<BioIdentificationDocumentStorageData> GetDocumentDataAsync(BioIdentificationDocument document) {
            // The blob is looked up by the document Id's string form inside the
            // BioIdentificationDocuments folder.
            BioIdentificationDocumentStorageData? documentData = await this.bioDataStorage.GetAsJsonAsync<BioIdentificationDocumentStorageData>(BlobStorageFolders.BioIdentificationDocuments, document.Id.ToString());
            
            return documentData;
        }
    }
}
