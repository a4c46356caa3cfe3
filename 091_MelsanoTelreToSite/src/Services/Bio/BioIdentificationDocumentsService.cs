/*
 * Reads and creates identification documents linked to a bio subject.
 * GetBioSubjectIdentificationDocumentAsync returns the document the subject currently points to,
 * using the loaded navigation property when present and the repository otherwise.
 * AddIdentificationDocumentAsync builds a document entity from an enrollment session, writes the
 * captured document as JSON to blob storage keyed by the new id, and queues the entity in the
 * repository. When asked, it also arranges for the subject to point at the new document once the
 * context is next saved.
 */
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using RT.Comb;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioIdentificationDocumentsService
{
	private ICombProvider _combProvider;

	private BioDataStorage _bioDataStorage;

	private BioIdentificationDocumentsRepository _bioDocumentsRepository;

	private AppDbContext _dbContext;

	public BioIdentificationDocumentsService(
		ICombProvider combProvider,
		BioDataStorage bioDataStorage,
		BioIdentificationDocumentsRepository bioDocumentsRepository,
		AppDbContext dbContext)
	{
		_combProvider = combProvider;
		_bioDataStorage = bioDataStorage;
		_bioDocumentsRepository = bioDocumentsRepository;
		_dbContext = dbContext;
	}

	public async Task<BioIdentificationDocument> GetBioSubjectIdentificationDocumentAsync(BioSubject bioSubject)
	{
		if (!bioSubject.CurrentIdentificationDocumentId.HasValue)
		{
			// A subject without a current document id is reported to the API caller as not found,
			// rather than returning null.
			throw new ApiException(ErrorCodesV2.BioSubjectIdentificationDocumentNotFound, $"BioSubject {bioSubject.Id} does not have a identification document");
		}
		return bioSubject.CurrentIdentificationDocument ?? await _bioDocumentsRepository.GetRequiredByIdAsync(bioSubject.CurrentIdentificationDocumentId.Value);
	}

	public async Task<BioIdentificationDocument> AddIdentificationDocumentAsync(BioSession bioSession, BioSubject subject, LoadedIdentificationDocumentReference capturedDocument, bool setAsCurrent = false)
	{
		if (bioSession.IdentificationDocumentProvider != IdentificationDocumentProviders.Frontend)
		{
			// Only documents captured by the frontend are handled. Sessions using any other
			// provider throw.
			throw new NotImplementedException();
		}
		BioIdentificationDocument identificationDocument = new BioIdentificationDocument
		{
			Id = _combProvider.Create(),
			DateEnrolled = DateTime.Now,
			Enrollment = bioSession,
			EnrollmentId = bioSession.Id,
			MatchedSubjectFace = FaceTecService.WasFaceMatchedToDocument(bioSession.MatchFaceToDocumentMatchedLevel, bioSession.MatchFaceToDocumentMinLevel) == true,
			Subject = subject,
			SubjectId = subject.Id
		};
		// The blob is written before the entity is added, so the storage key always matches the
		// document id.
		await _bioDataStorage.PutAsJsonAsync(BlobStorageFolders.BioIdentificationDocuments, identificationDocument.Id.ToString(), capturedDocument.ToStorageData());
		await _bioDocumentsRepository.AddAsync(identificationDocument);
		if (setAsCurrent)
		{
			// The subject is repointed only inside a post-save action, so it never references the
			// document before a save has run. The caller must still save the context for this to
			// happen.
			_dbContext.AddPostSaveChangesAction(delegate
			{
				subject.CurrentIdentificationDocumentId = identificationDocument.Id;
				subject.CurrentIdentificationDocument = identificationDocument;
			});
		}
		return identificationDocument;
	}
}
