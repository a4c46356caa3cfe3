/*
 * Gathers the data needed to import a document together with its signatures. The public method
 * checks the caller's permission and then delegates to the internal one. The internal method walks
 * the flow actions by step and fills one entry per action, and one per sign rule user, through a
 * shared helper. The helper loads stored evidences from blob storage and copies the signature
 * fields.
 */
using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// What another instance needs to import the document with its signatures (the notarization job sends it):
    /// its creator and, per flow action (and sign rule user), the stored evidences and the signature's hash,
    /// certificate thumbprint and PDF field name.
    /// </summary>
    public async Task<DocumentImportDataModel> GetImportDataModelAsync(Document doc, ClaimsPrincipal user)
    {
        // The permission check comes first. GetImportDataModelInternalAsync skips it, so callers
        // of that method must have authorized the access already.
        await authService.RequirePermissionAsync(user, doc, Permissions.ViewDocumentImportData);
        return await GetImportDataModelInternalAsync(doc);
    }

    public async Task<DocumentImportDataModel> GetImportDataModelInternalAsync(Document doc)
    {
        var model = new DocumentImportDataModel
        {
            Id = doc.Id,
            Key = doc.Key,
            Creator = doc.CreatedBy is User creator ? mc.ToParticipantUserModel(creator) : null,
            FlowActions = [],
        };

        // One entry per flow action: the notarization job looks each one up.
        foreach (var fa in doc.FlowActions.OrderBy(fa => fa.Step))
        {
            var item = new FlowActionImportDataModel { Id = fa.Id };
            // A Signer carries its signature data directly, while a SignRule carries it per rule
            // user. Other action types get an entry with only their Id.
            if (fa is Entities.Signer signer)
                await fillSignatureImportDataAsync(item, signer.EvidencesStorageId, signer.SignatureHash, signer.SigningCertificateThumbprint, signer.SignatureFieldName);
            if (fa is SignRule rule)
            {
                item.SignRuleUsers = [];
                foreach (var sru in rule.SignRuleUsers)
                {
                    var userItem = new FlowActionImportDataModel { Id = sru.Id };
                    await fillSignatureImportDataAsync(userItem, sru.EvidencesStorageId, sru.SignatureHash, sru.SigningCertificateThumbprint, sru.SignatureFieldName);
                    item.SignRuleUsers.Add(userItem);
                }
            }
            model.FlowActions.Add(item);
        }

        return model;
    }

    private async Task fillSignatureImportDataAsync(SignatureImportDataModel item, string? evidencesStorageId, string? signatureHash,
        string? signingCertificateThumbprint, string? signatureFieldName)
    {
        // No storage id means no lookup and null bytes. Otherwise the result is whatever
        // GetIfExistsAsync returns for that id.
        item.EvidencesBytes = string.IsNullOrEmpty(evidencesStorageId) ? null : await blobStorage.GetIfExistsAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId);
        item.SignatureHash = signatureHash;
        item.SigningCertificateThumbprint = signingCertificateThumbprint;
        item.SignatureFieldName = signatureFieldName;
        // This value has three states: null when there is no field name, true only when the name
        // parses with the ElectronicTimestamp type, and false when it parses with another type or
        // fails to parse.
        item.IsElectronicTimestamp = string.IsNullOrEmpty(signatureFieldName) ? null
            : CustomSignatureFieldNameDto.TryParse(signatureFieldName)?.Type == SignatureFieldNameTypes.ElectronicTimestamp;
    }
}
