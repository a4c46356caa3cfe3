/*
 * Helpers for the document service enforce signer-count limits, trim signature positions,
 * summarize flow edits from the change tracker, decide which access validation a document needs,
 * issue access tickets, render QR codes, total storage and convert uploads to PDF/A. Access runs
 * in a fixed order: the key loads the document, getDocumentAccessValidationType picks the
 * effective validation, ensureDocumentAccessIsValidAsync enforces it through a handler, and only
 * after that are tickets issued. getFlowEditedDetails reads Entity Framework Core entry states, so
 * it must run before SaveChanges, which resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Parameters;
using Melsano.Signer.Api.QRCode;
using Melsano.Signer.Api.Signature.AccessTokens;
using Melsano.Signer.Api.Signers;
using Melsano.Signer.Site.Emails.Views.Models;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Extensions;
using Melsano.Signer.Site.Entities.ReferenceIdentities.Base;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;
using QRCoder;
using Microsoft.AspNetCore.Http;
using Melsano.Signer.Api.Documents.Validations;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Site.Utilities;
using Melsano.PdfService.Client.Models.Shared.Authentication;
using Melsano.Signer.Api.FileStack.Models;
using Melsano.Spa.Api;
using Melsano.Pki;
using System.Text.Json;
using Melsano.Signer.Api.Settings.GeneralSettings;
using Melsano.Signer.Api.Summaries;
using Melsano.Signer.Api.Settings.Security;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Signature.Capture;
using Melsano.Signer.Api.FileStack.FileStackRepository;
using Melsano.Signer.Api.Public.Models;
using Melsano.PdfService.Api;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Valida se o documento está dentro das regras de quantidade de signatários definidas no aplicativo.
        /// Não valida para assinaturas rápidas (formato WEB GENERIC, que pode ter muitos links no push).
        /// </summary>
        private void validateMaxSignersPerDocument(List<FlowAction> flowActions, SignatureTypes signatureType)
        {
            // WebGeneric documents are exempt from the limit. For example, with a configured
            // maximum of 50, a Common document with 51 signers throws, and the error payload
            // carries the maximum.
            if (flowActions.GetSignersCount() > appGeneralConfig.MaxSignersPerDocument && signatureType != SignatureTypes.WebGeneric)
                throw exception.Api(ErrorCodes.MaxSignersPerDocumentRuleError, new { appGeneralConfig.MaxSignersPerDocument });
        }

        /// <summary>
        /// A single SignaturePosition replaces the whole list. Every type except WebGeneric is then
        /// cut down to its first position. With no single position and three in the list, Common
        /// keeps one and WebGeneric keeps all three.
        /// </summary>
        private static void normalizeSignaturePositions(ISignaturePositionRequest request, SignatureTypes signatureType = SignatureTypes.Common)
        {
            // When both the single position and the list are set, the single position wins and the
            // list is discarded.
            if (request.SignaturePosition != null)
                request.SignaturePositions = new List<DocumentMarkPositionModel> { request.SignaturePosition };

            if (signatureType != SignatureTypes.WebGeneric)
            {
                // A null list makes this comparison false, so a missing list is left untouched
                // rather than failing.
                if (request.SignaturePositions?.Count > 1)
                    request.SignaturePositions = new List<DocumentMarkPositionModel> { request.SignaturePositions[0] };
            }
        }

        /// <summary>
        /// Builds the edit summary from the tracked entity states, so it depends on the pending
        /// changes still being unsaved in dbContext.
        /// </summary>
        private DocumentEventFlowEditedDetails getFlowEditedDetails(Document doc)
        {
            // The tracker holds entities from every document in the context, so each query below
            // also filters on this document's Id.
            var allEntityEntries = dbContext.ChangeTracker.Entries();
            var deletedEntityEntries = allEntityEntries.Where(e => e.State == EntityState.Deleted);
            var modifiedEntityEntries = allEntityEntries.Where(e => e.State == EntityState.Modified);

            // Added items are found by checking each of the document's own actions and observers.
            // Deleted items are taken from the tracker instead of the collections. Each edited
            // dictionary maps the current entity to a copy built from its original values. The
            // SignRuleUser filter navigates SignRule, so that navigation has to be loaded for
            // every modified SignRuleUser.
            return new DocumentEventFlowEditedDetails
            {
                AddedActions = doc.FlowActions.Where(fa => dbContext.Entry(fa).State == EntityState.Added).ToList(),
                AddedObservers = doc.Observers.Where(o => dbContext.Entry(o).State == EntityState.Added).ToList(),
                DeletedActions = deletedEntityEntries.Where(e => e.Entity is FlowAction a && a.DocumentId == doc.Id).ToList().ConvertAll(e => e.Entity as FlowAction),
                DeletedObservers = deletedEntityEntries.Where(e => e.Entity is Observer a && a.DocumentId == doc.Id).ToList().ConvertAll(e => e.Entity as Observer),
                EditedActions = modifiedEntityEntries.Where(e => e.Entity is FlowAction a && a.DocumentId == doc.Id).ToDictionary(e => e.Entity as FlowAction, e => e.OriginalValues.ToObject() as FlowAction),
                EditedObservers = modifiedEntityEntries.Where(e => e.Entity is Observer a && a.DocumentId == doc.Id).ToDictionary(e => e.Entity as Observer, e => e.OriginalValues.ToObject() as Observer),
                EditedSignRuleUsers = modifiedEntityEntries.Where(e => e.Entity is SignRuleUser a && a.SignRule.DocumentId == doc.Id).ToDictionary(e => e.Entity as SignRuleUser, e => e.OriginalValues.ToObject() as SignRuleUser)
            };
        }

        /// <summary>
        /// Fast is returned only while the signature-types feature is enabled; otherwise the
        /// default falls back to Common.
        /// </summary>
        private SignatureTypes getDefaultFastSignatureType()
        {
            if (!signatureTypesConfig.Enabled)
                return SignatureTypes.Common;

            return SignatureTypes.Fast;
        }

        /// <summary>
        /// The rules apply in order. An explicit FreeAccess gives null, meaning no validation. Any
        /// other explicit value is used as it is. An unset value gives null unless every access
        /// must be validated, and in that case the configured default applies. For example, unset
        /// with the requirement on and default X gives X.
        /// </summary>
        private DocumentAccessValidationType? getDocumentAccessValidationType(Document doc)
        {
            if (doc.AccessValidationType == DocumentAccessValidationType.FreeAccess)
                return null;

            if (doc.AccessValidationType != null)
                return doc.AccessValidationType;

            if (!documentAccessValidationConfig.RequireForEveryDocumentAccess)
                return null;

            return documentAccessValidationConfig.DefaultValidationType;
        }

        /// <summary>
        /// Fails when the feature is disabled. A null Type in the returned model tells the caller
        /// that no validation is needed for this key.
        /// </summary>
        public async Task<DocumentAccessValidationTypeModel> GetDocumentAccessValidationTypeForKeyAsync(string key, string ipAddress)
        {
            if (!documentAccessValidationConfig.Enabled)
                throw exception.Api(ErrorCodes.DocumentAccessValidationRuleIsDisabled);

            var doc = await documentRepository.SelectByKeyAsync(key, ipAddress, true);
            var type = getDocumentAccessValidationType(doc);
            return new DocumentAccessValidationTypeModel
            {
                Type = type
            };
        }

        /// <summary>
        /// Validation runs only when a type resolved. Without one, the tickets are issued straight
        /// away.
        /// </summary>
        public async Task<DocumentAccessTicketResponse> GenerateDocumentInfoAccessTicketForAccessCodeAsync(string key, string accessCode, string ipAddress)
        {
            var document = await documentRepository.SelectByKeyAsync(key, ipAddress, true);
            var accessValidationType = getDocumentAccessValidationType(document);
            if (accessValidationType.HasValue)
                await ensureDocumentAccessIsValidAsync(accessCode, document, accessValidationType);

            // Each ticket is issued for one endpoint path built from the document key.
            var accessTicket = accessTicketProvider.Issue("/api/v2/documents/keys/" + key + "/signatures");

            var downloadTicket = accessTicketProvider.Issue("/api/documents/keys/" + key + "/ticket");

            var fileDownloadTicket = accessTicketProvider.Issue("/api/documents/files/keys/" + key + "/ticket");

            var envelopeFilesTickets = new Dictionary<Guid, string>();
            // For documents that are not envelopes the dictionary stays empty rather than null.
            // Add throws if the same file Id appears twice.
            if (document.IsEnvelope)
            {
                var files = await documentFileRepository.SelectByDocumentIdAndTypeAsync(document.Id, DocumentFileTypes.EnvelopePart);
                foreach (var file in files)
                {
                    var fileDownloadEnvelopeTicket = accessTicketProvider.Issue($"/api/documents/keys/{key}/envelope/files/{file.Id}/ticket");
                    envelopeFilesTickets.Add(file.Id, fileDownloadEnvelopeTicket);
                }
            }

            return new DocumentAccessTicketResponse
            {
                DocumentAccessInfoTicket = accessTicket,
                DocumentAccessDownloadTicket = downloadTicket,
                DocumentAccessFileDownloadTicket = fileDownloadTicket,
                DocumentAccessEnvelopeFileAccessTickets = envelopeFilesTickets
            };
        }

        /// <summary>
        /// The handler is chosen by validation type. A missing code is rejected up front only when
        /// that handler declares it needs one.
        /// </summary>
        private async Task ensureDocumentAccessIsValidAsync(string accessCode, Document document, DocumentAccessValidationType? accessValidationCodeType)
        {
            var accessValidationHandler = documentAccessValidationHandlerProvider.GetHandler(accessValidationCodeType);

            if (accessValidationHandler.RequiresAccessCode && string.IsNullOrEmpty(accessCode))
                throw exception.Api(ErrorCodes.DocumentAccessCodeRequired);

            // A user is passed only when the current agent exists and is of type User. Otherwise
            // the handler validates with a null user.
            User user = business.CurrentAgent == null || business.CurrentAgent.Type != AgentTypes.User ? null : business.UserAgent();

            bool isValid = await accessValidationHandler.ValidateAsync(document, user, accessCode);
            if (!isValid)
            {
                // The error code tells code-based handlers apart from evidence-based ones, so
                // callers can report the right failure.
                throw exception.Api(accessValidationHandler.RequiresAccessCode
                    ? ErrorCodes.InvalidDocumentAccessCode
                    : ErrorCodes.InvalidDocumentAccessEvidence);
            }
        }

        /// <summary>
        /// Reuses the already initialized user when there is one. Otherwise it initializes the
        /// business context with the agent first, because UserAgent can only be read after
        /// InitializeAsync.
        /// </summary>
        public async Task<User> GetOrInitializeUserAsync(Agent agent)
        {
            var currentUser = business.UserAgentIfAny();
            if (currentUser != null)
                return currentUser;

            await business.InitializeAsync(agent);
            return business.UserAgent();
        }

        /// <summary>
        /// Builds the public signature URL from the site, key and ticket, then encodes it as a QR
        /// code. Error correction level Q recovers about a quarter of damaged modules. The image is
        /// rendered as base64 at 10 pixels per module, and the using blocks dispose each
        /// intermediate object.
        /// </summary>
        public static string GetPublicSignatureQRCodeImageBase64(string documentKey, string ticket, Uri siteUrl)
        {
            string publicSignatureUrl = SignerQRCode.CreatePublicSignatureQRCodeV2(siteUrl, documentKey, ticket);
            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            {
                using (QRCodeData qrCode = qrGenerator.CreateQrCode(publicSignatureUrl, QRCodeGenerator.ECCLevel.Q))
                {
                    using (Base64QRCode qrCodeImage = new Base64QRCode(qrCode))
                    {
                        return qrCodeImage.GetGraphic(10);
                    }
                }
            }
        }

        public async Task<long> GetTotalStorageUsedAsync(Guid subscriptionId)
        {
            // Passes the repository's subscription total straight through.
            var totalSize = await documentRepository.SelectTotalStorageUsedBySubscriptionIdAsync(subscriptionId);
            return totalSize;
        }

        /// <summary>
        /// Utilizado para padronizar o enum no serviço PdfApi.
        /// </summary>
        private static PdfAProfiles? mapPdfAProfile(PdfAProfile? profile)
        {
            // Any value not listed, including null, maps to null, which leaves the PDF/A profile
            // unset for the PDF service call.
            return profile switch
            {
                PdfAProfile.PdfA1A => PdfAProfiles.PdfA1A,
                PdfAProfile.PdfA1B => PdfAProfiles.PdfA1B,
                PdfAProfile.PdfA2A => PdfAProfiles.PdfA2A,
                PdfAProfile.PdfA2B => PdfAProfiles.PdfA2B,
                PdfAProfile.PdfA2U => PdfAProfiles.PdfA2U,
                PdfAProfile.PdfA3A => PdfAProfiles.PdfA3A,
                PdfAProfile.PdfA3B => PdfAProfiles.PdfA3B,
                PdfAProfile.PdfA3U => PdfAProfiles.PdfA3U,
                PdfAProfile.PdfA4 => PdfAProfiles.PdfA4,
                PdfAProfile.PdfA4F => PdfAProfiles.PdfA4F,
                PdfAProfile.PdfA4E => PdfAProfiles.PdfA4E,
                _ => null
            };
        }

        /// <summary>
        /// Converte os arquivos enviados em upload para o formato PDF/A, retornando a lista com os blobs convertidos
        /// substituindo os arquivos originais na mesma ordem.
        /// </summary>
        private async Task<List<FileUploadModel>> convertFilesToPdfAAsync(List<FileUploadModel> files, PdfAProfiles? profile = null)
        {
            // Files are converted one at a time, each awaited in turn, so the output keeps the
            // input order. An empty input yields an empty list.
            var convertedFiles = new List<FileUploadModel>();

            foreach (var file in files)
            {
                // Source and target are both the uploads folder. JavaScript removal and repair are
                // turned off.
                var result = await pdfApiService.ConvertPdfAsync(
                    sourceFolderPath: BlobStorageFolders.Uploads,
                    blobName: file.Id.ToString(),
                    convertedFolderPath: BlobStorageFolders.Uploads,
                    removeJavaScript: false,
                    attemptRepair: false,
                    profile: profile
                );

                // When no converted blob id comes back, the original id is kept so the entry still
                // points at the uploaded blob. The remaining metadata is copied from the source
                // file.
                convertedFiles.Add(new FileUploadModel
                {
                    Id = result.ConvertedBlobId?.ToString() ?? file.Id,
                    ContentType = file.ContentType,
                    DisplayName = file.DisplayName,
                    Key = file.Key,
                    Name = file.Name
                });
            }

            return convertedFiles;
        }

    }
}
