using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services;

public class DocumentIdentificationService
{
    private readonly DocumentKeyGeneratorProvider documentKeyGeneratorProvider;
    private readonly EntitiesRepository entitiesRepository;

    public DocumentIdentificationService(
        DocumentKeyGeneratorProvider documentKeyGeneratorProvider,
        EntitiesRepository entitiesRepository
    )
    {
        this.documentKeyGeneratorProvider = documentKeyGeneratorProvider;
        this.entitiesRepository = entitiesRepository;
    }

    /// <summary>
    /// Creates a document identity for documents whose identities are not known beforehand.
    /// </summary>
    /// <param name="sub">The subscription of the new document.</param>
    /// <param name="givenDocumentKey">A key supplied by the client to use for the document.</param>
    /// <exception cref="ApiException">If some error occurred during validation</exception>
    public async Task<DocumentIdentity> CreateIdentityAsync(Subscription sub, string? givenDocumentKey)
    {
        // The generator depends on the subscription, so both generated and client-given keys
        // follow that subscription's key format.
        var documentKeyGenerator = documentKeyGeneratorProvider.GetGenerator(sub);

        Guid documentId;
        string documentKey;
        Guid? documentKeyId;
        // A null or empty key means no reserved key was given; a new id is created first because
        // the generator derives the key from it.
        if (string.IsNullOrEmpty(givenDocumentKey))
        {
            // No key given. Generate a new one.
            documentId = Util.NewId();
            documentKey = documentKeyGenerator.Generate(documentId);
            // A null key id tells PersistIdentityAsync to create a new key entity instead of
            // loading one.
            documentKeyId = null;
        }
        else
        {
            // The format is checked before the repository is queried, so malformed keys are
            // rejected without a lookup.
            if (!documentKeyGenerator.TryParse(givenDocumentKey, out var parsedKey))
            {
                var errorCode = ErrorCodesV2.KeyNotInExpectedFormat;
                var errorMsg = $"The given key '{givenDocumentKey}' is not in the expected format";
                throw new ApiException(errorCode, errorMsg);
            }
            // Query the key by its parsed value.
            var keyEntity = await entitiesRepository.FindDocumentKeyAsync(parsedKey);
            if (keyEntity is null || keyEntity.SubscriptionId != sub.Id)
            {
                throw new ApiException(ErrorCodesV2.KeyNotFound, $"The given key '{givenDocumentKey}' does not exist");
            }
            // A reserved key can back only one document; reusing it would attach two documents to
            // the same key.
            if (keyEntity.HasDocument)
            {
                throw new ApiException(ErrorCodesV2.KeyHasDocument, $"The given key '{givenDocumentKey}' is already associated with another document");
            }
            documentKey = keyEntity.Value;
            documentKeyId = keyEntity.Id;

            // Check if the key can tell the document id from its value
            // Otherwise generate a random one
            var parsedGuid = documentKeyGenerator.GetDocumentId(keyEntity.Value);
            // When the key value encodes a document id, that id is kept so the key and id stay
            // consistent; otherwise the key carries no id and any fresh one will do.
            documentId = parsedGuid ?? Util.NewId();
        }

        return new DocumentIdentity(sub.Id, documentId, documentKey, documentKeyId);
    }

    /// <summary>
    /// Persists the not-yet-known identity of a document.
    /// </summary>
    /// <param name="identity">The identity to reserve.</param>
    public async Task PersistIdentityAsync(DocumentIdentity identity)
    {
        DocumentKey keyEntity;
        // An existing key was reserved beforehand and must already be stored, so it is loaded with
        // the required lookup rather than created again.
        if (identity.DocumentKeyExists)
        {
            keyEntity = await entitiesRepository.GetRequiredDocumentKeyAsync(identity.DocumentKeyId!.Value);
        }
        else
        {
            keyEntity = DocumentKey.Create(identity.SubscriptionId, identity.DocumentKey);
            await entitiesRepository.AddEntityAsync(keyEntity);
        }

        // Persist the association of the Document ID with the Document Key. This will reserve the Document ID for
        // the rest of the operations.
        keyEntity.DocumentId = identity.DocumentId;
    }
}
