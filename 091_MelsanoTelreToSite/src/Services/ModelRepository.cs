/*
 * Reads the signer list stored for a document, choosing a path by the document's
 * SignerModelsVersion. Version 3 data is read straight from the SignerModels blob folder. Versions
 * 1 and 2 are rebuilt: the last signed file is opened again through the signature service for the
 * document's signature type, and each signer it yields is given the validation results stored for
 * the signer with the same signature value. The nested legacy classes give the stored JSON shapes
 * for those older versions.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.RemoteSignature;

namespace Melsano.TelreTo.Site.Services;

public class ModelRepository(BlobStorage blobStorage, SignatureServiceProvider signatureServiceProvider)
{
    /// <summary>
    /// Versions 1 and 2 take the rebuild path. Any version other than 1, 2 or 3 throws
    /// NotSupportedException.
    /// </summary>
    public Task<List<SignerModel>> GetDocumentSignersAsync(Document document) => document.SignerModelsVersion switch
    {
        1 => this.buildDocumentSignersAsync<SignerModelV1>(document),
        2 => this.buildDocumentSignersAsync<SignerModelV2>(document),
        3 => blobStorage.GetJsonAsAsync<List<SignerModel>>(BlobStorageFolders.SignerModels, document.Id),
        _ => throw new NotSupportedException($"Unsupported SignerModels version: {document.SignerModelsVersion}"),
    };

    private async Task<List<SignerModel>> buildDocumentSignersAsync<TStoredModel>(Document document)
        where TStoredModel : SignerModelV1
    {
        var legacySigners = await blobStorage.GetJsonAsAsync<List<TStoredModel>>(BlobStorageFolders.SignerModels, document.Id);

        // Requires LastSignatureId. If it is null, .Value throws InvalidOperationException before
        // any signature is opened.
        using var signatureStream = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedFiles, document.LastSignatureId!.Value);
        var openSignatureResult = await signatureServiceProvider.GetService(document.SignatureType).OpenAsync(signatureStream, new SignatureValidationOptions(null));

        foreach (var signer in openSignatureResult.Signers)
        {
            // Signers are matched by comparing signature value bytes, and the first stored match
            // wins. A signer with no stored match gets null validation results.
            var legacySigner = legacySigners.FirstOrDefault(s => s.Signature!.Value.SequenceEqual(signer.Signature!.Value));
            signer.ValidationResults = legacySigner?.ValidationResults;
        }
        return openSignatureResult.Signers;
    }

    private class SignerModelV1
    {
        public DigestAlgorithmAndValueModel? MessageDigest { get; set; }
        public SignatureAlgorithmAndValueModel? Signature { get; set; }
        public DateTimeOffset? SigningTime { get; set; }
        public DateTimeOffset? CertifiedDateReference { get; set; }
        public bool IsDocumentTimestamp { get; set; }
        public string? SignatureFieldName { get; set; }
        public ValidationResultsModel? ValidationResults { get; set; }
        public CertificateModel? Certificate { get; set; }
    }

    /// <summary>
    /// The rebuild reads only Signature and ValidationResults, both inherited from V1, so the V2
    /// members only have to match the stored JSON.
    /// </summary>
    private class SignerModelV2 : SignerModelV1
    {
        public SignaturePolicyIdentifierModel? SignaturePolicy { get; set; }
        public List<Melsano.TelreTo.Api.CadesSignature.CadesTimestampModel>? Timestamps { get; set; }
        public bool? HasLtv { get; set; }
        public Melsano.TelreTo.Api.XmlSignature.XmlSignedEntityTypes? XmlSignedEntityType { get; set; }
        public Melsano.TelreTo.Api.XmlSignature.XmlElementModel? XmlSignedElement { get; set; }
        public DateTimeOffset Date { get; set; }
    }
}
