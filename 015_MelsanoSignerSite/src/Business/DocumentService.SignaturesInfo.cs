/*
 * Builds the public view of batch signing tickets, works out where a public signing ticket should
 * redirect, and reports the signatures on stored documents, envelope parts and pre-uploaded files.
 * Each signature path picks a blob folder and storage id, asks signatureService.GetSignersAsync
 * for signer DTOs, then runs them through convertSignersAsync, convertSignerAsync and
 * getEvidencesModelAsync to get SignerModel values. Identifier masking and evidence visibility are
 * decided once, at the top of that chain, and passed down. Key-based validation tries a document,
 * then a document file, then the external scanner, in that order.
 */
using System.Security.Claims;
using Melsano.Scanner.Api.Documents;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Signer.Site.Services;
using Melsano.Scanner.Client;
using Document = Melsano.Signer.Site.Entities.Document;
using FlowActionTicketDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto.FlowActionTicketDto;
using FlowActionTicketAuthenticationType = Melsano.Signer.Site.Classes.Dto.FlowActionDto.FlowActionTicketAuthenticationType;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Decodes a batch ticket and returns one PublicActionInfoModel per action it lists. An expired
    /// ticket returns at once, with only IsTicketExpired set and no repository lookups. Each action
    /// gets its own FlowActionTicketDto copied from the batch fields, so it is rendered as if it
    /// had a single-action ticket.
    /// </summary>
    public async Task<PublicMultiActionInfoModel> GetPublicBatchInfoAsync(string ticket)
    {
        var ticketData = await flowActionTicketProvider.DecodeBatchAsync(ticket, false);

        if (ticketData.IsExpired)
        {
            return new PublicMultiActionInfoModel { IsTicketExpired = true };
        }

        var infoList = new List<PublicActionInfoModel>();
        // Deduplicated so each document loads only once; for example, three actions over two
        // documents give two ids.
        var documentIds = ticketData
            .FlowActions.Select(f => f.DocumentId)
            .Distinct()
            .ToList();
        var documents = await documentRepository.SelectByIdsAsync(documentIds, true);
        await attachmentRepository.LoadPublicAttachmentsAsync(documents, false);
        // Index of each document's flow actions, so the lookup for an action only searches the
        // document that action names.
        var flowActionsByDocument = documents.ToDictionary(
            d => d.Id,
            d => d.FlowActions.ToList()
        );
        // Organization settings are fetched once per distinct subscription, awaited one after
        // another. Because the keys come from the same document list, the later lookup by
        // doc.SubscriptionId always finds an entry.
        var generalSettingsBySubscription = new Dictionary<Guid, OrganizationGeneralSettingsJson>();
        foreach (var subscriptionId in documents.Select(d => d.SubscriptionId).Distinct())
        {
            generalSettingsBySubscription[subscriptionId] =
                await settingService.GetOrganizationGeneralSettingsAsync(subscriptionId);
        }

        foreach (var action in ticketData.FlowActions)
        {
            // An action whose document was not returned fails the whole batch with
            // DocumentNotFound; it is not skipped.
            var doc =
                documents.FirstOrDefault(d => d.Id == action.DocumentId)
                ?? throw exception.Api( Api.ErrorCodes.DocumentNotFound);
            // The action's flow action id must belong to that document, otherwise the whole batch
            // fails.
            var flowAction =
                flowActionsByDocument[doc.Id].FirstOrDefault(f => f.Id == action.FlowActionId)
                ?? throw exception.Api(Api.ErrorCodes.NoActionFoundWithThisRuleUser);

            // CentralizedOrigin is rebuilt per action. DocumentId becomes the current document,
            // while the generator user and application ids come from the batch ticket. It stays
            // null when the batch has no centralized origin.
            var actionTicketData = new FlowActionTicketDto
            {
                FlowActionId = action.FlowActionId,
                RuleUserId = action.RuleUserId,
                DigitalSignatureOnly = ticketData.DigitalSignatureOnly,
                CentralizedOrigin =
                    ticketData.CentralizedOrigin == null
                        ? null
                        : new CentralizedTicketOrigin
                        {
                            DocumentId = doc.Id,
                            GeneratedByUserId = ticketData.CentralizedOrigin.GeneratedByUserId,
                            GeneratedByApplicationId = ticketData
                                .CentralizedOrigin
                                .GeneratedByApplicationId,
                        },
                RequesterApplicationId = ticketData.RequesterApplicationId,
                RequesterUserId = ticketData.RequesterUserId,
                RecipientEmail = ticketData.RecipientEmail,
                RecipientPhone = ticketData.RecipientPhone,
                PhoneAuthenticationType = ticketData.PhoneAuthenticationType,
                ExpirationDate = ticketData.ExpirationDate,
            };

            // Each call gets the general settings for its own document's subscription, taken from
            // the cache built above.
            var info = await GetPublicActionInfoModel(
                flowAction,
                doc,
                actionTicketData,
                null,
                false,
                true,
                generalSettingsBySubscription[doc.SubscriptionId]
            );
            infoList.Add(info);
        }

        // ActionInfo follows the order of ticketData.FlowActions, repeats included, not the order
        // of the loaded documents.
        return new PublicMultiActionInfoModel { ActionInfo = infoList };
    }

    /// <summary>
    /// Issues a new ticket for another flow action using the same authentication channel as the
    /// existing ticket. The null-forgiving operators assume the field that matches the type is set:
    /// the application id, the email, or the phone for both SMS and WhatsApp. Every other type
    /// falls back to a user ticket for RequesterUserId, or actionUser.Id when that is null.
    /// </summary>
    private async Task<string> issueTicketForSameAuthTypeAsync(
        Guid flowActionId,
        Guid? ruleUserId,
        FlowActionTicketDto ticketData,
        User actionUser
    )
    {
        return ticketData.AuthenticationType switch
        {
            FlowActionTicketAuthenticationType.Application
                => await flowActionTicketProvider.IssueApplicationTicketAsync(
                    flowActionId,
                    ticketData.RequesterApplicationId!.Value,
                    ruleUserId
                ),
            FlowActionTicketAuthenticationType.Email
                => await flowActionTicketProvider.IssueEmailTicketAsync(
                    flowActionId,
                    ticketData.RecipientEmail!,
                    ruleUserId
                ),
            FlowActionTicketAuthenticationType.SMS
                => await flowActionTicketProvider.IssueSMSTicketAsync(
                    flowActionId,
                    ticketData.RecipientPhone!,
                    ruleUserId
                ),
            FlowActionTicketAuthenticationType.Whatsapp
                => await flowActionTicketProvider.IssueWhatsappTicketAsync(
                    flowActionId,
                    ticketData.RecipientPhone!,
                    ruleUserId
                ),
            _
                => await flowActionTicketProvider.IssueUserTicketAsync(
                    flowActionId,
                    ticketData.RequesterUserId ?? actionUser.Id,
                    ruleUserId
                ),
        };
    }

    /// <summary>
    /// Batch tickets are not decoded here. They go straight to the batch signing page with the
    /// ticket as a query parameter. A single-action ticket is decoded to find its flow action and
    /// document key, and the culture is chosen for the ticket's rule user.
    /// </summary>
    public async Task<Uri> GetPublicSignatureRedirectUrlAsync(string ticket)
    {
        if (flowActionTicketProvider.IsBatchActionTicket(ticket))
        {
            return appGeneralConfig
                .GetPublicBatchSignUri(generalConfig.Value.GetSiteUri())
                .AddOrSetQueryParam("ticket", ticket);
        }

        var ticketData = await flowActionTicketProvider.DecodeAsync(ticket, false);
        var docAndAction = await flowActionRepository.SelectByIdAsync(
            ticketData.FlowActionId,
            true,
            false
        );
        // The explicit interface cast is needed to reach GetNotificationLanguage on the loaded
        // flow action.
        var language = ((IUserNotifiable)docAndAction).GetNotificationLanguage(ticketData.RuleUserId);
        return mailFormatter.AppendCulture(
            mailFormatter.GetPublicSignatureUri(docAndAction.Document.Key, ticket),
            language
        );
    }

    /// <summary>
    /// Reads signatures from the signed document's CMS file in the CMS folder. The document's flow
    /// actions, its forced CAdES flag and the caller's start offset are passed through. Complete
    /// evidences are shown only when the caller passes true.
    /// </summary>
    private async Task<DocumentSignaturesInfoModel> getSignaturesInfoAsync(
        Document doc,
        bool hasPermissionToViewCompleteEvidences = false,
        int? start = null,
        bool maskIdentifier = false
    )
    {
        var signersDto = await signatureService.GetSignersAsync(
            BlobStorageFolders.CMS,
            doc.SignedDocument.CMSStorageId,
            doc.MimeType,
            true,
            doc.FlowActions,
            doc.ForceCadesSignature,
            start,
            doc.SignatureType,
            doc.SecurityContextId
        );

        return mc.ToSignaturesInfoModel(
            doc,
            await convertSignersAsync(
                signersDto,
                hasPermissionToViewCompleteEvidences,
                maskIdentifier
            )
        );
    }

    /// <summary>
    /// Envelope part variant. It reads the part's own file from the Envelope folder, with no flow
    /// actions, CAdES not forced and no offset. Signature type and security context come from the
    /// parent document. Complete-evidence permission stays at its false default.
    /// </summary>
    private async Task<DocumentSignaturesInfoModel> getSignaturesInfoAsync(
        DocumentFile file,
        bool maskIdentifier = false
    )
    {
        var signersDto = await signatureService.GetSignersAsync(
            BlobStorageFolders.Envelope,
            file.FileStorageId,
            file.MimeType,
            true,
            null,
            false,
            null,
            file.Document.SignatureType,
            file.Document.SecurityContextId
        );
        return mc.ToSignaturesInfoModel(file, await convertSignersAsync(signersDto, maskIdentifier: maskIdentifier));
    }

    /// <summary>
    /// Evidence hiding is decided once per call. It applies when the configuration flag is on and
    /// the current agent is absent or not an Application. For example, flag on with no agent hides
    /// evidences, flag on with an Application agent shows them, and flag off always shows them.
    /// </summary>
    private async Task<List<SignerModel>> convertSignersAsync(
        List<SignerDto> signers,
        bool hasPermissionToViewCompleteEvidences = false,
        bool maskIdentifier = false
    )
    {
        var models = new List<SignerModel>();
        var moreAgent = business.CurrentAgent;
        var hideEvidencesInPublicValidation =
            electronicSignatureConfig.Value.HideEvidencesInPublicValidation
            && (moreAgent == null || moreAgent is not Entities.Application);

        // Signers are converted one at a time, so the output order matches the input order.
        foreach (var item in signers)
        {
            models.Add(
                await convertSignerAsync(
                    item,
                    hasPermissionToViewCompleteEvidences,
                    hideEvidencesInPublicValidation,
                    maskIdentifier
                )
            );
        }

        return models;
    }

    private async Task<SignerModel> convertSignerAsync(
        SignerDto dto,
        bool hasPermissionToViewCompleteEvidences,
        bool hideEvidences,
        bool maskIdentifier = false
    )
    {
        // Without masking the raw identifier is returned. With masking, the handler registered for
        // the signer's IdentifierType formats it, and its result is used instead.
        var value = dto.Identifier;

        if (maskIdentifier)
        {
            var handler = identifierHandlerProvider.GetHandlerOfType(dto.IdentifierType);

            value = handler.Format(dto.Identifier, true);
        }

        return new SignerModel
        {
            AttributeCertificates = dto.AttributeCertificates,
            CertificateThumbprint = dto.CertificateThumbprint,
            CompanyIdentifier = dto.CompanyIdentifier,
            CompanyName = dto.CompanyName,
            EmailAddress = dto.EmailAddress,
            Identifier = value,
            IdentifierType = dto.IdentifierType,
            IsElectronic = dto.IsElectronic,
            IssuerName = dto.IssuerName,
            SigningTime = dto.SigningTime,
            SubjectName = dto.SubjectName,
            SocialName = socialNameFormatter.GetSocialName(dto),
            ValidationResults = dto.ValidationResults,
            Evidences = hideEvidences
                ? null
                : await getEvidencesModelAsync(dto, hasPermissionToViewCompleteEvidences),
            IsTimestamp = dto.IsTimestamp,
            ValidityStart = dto.ValidityStart,
            ValidityEnd = dto.ValidityEnd,
            SignatureTimestamps = dto.SignatureTimestamps,
            ArchiveTimestamps = dto.ArchiveTimestamps,
        };
    }

    /// <summary>
    /// Returns null in three cases: the signer has no evidence storage id, the blob is missing, or
    /// the deserialized evidences contain nothing. Otherwise it maps them together with the raw
    /// bytes, the signer's stored SHA-256 and a download link built from the same storage id.
    /// </summary>
    private async Task<EvidencesModel> getEvidencesModelAsync(
        SignerDto dto,
        bool hasPermissionToViewCompleteEvidences
    )
    {
        var evidenceStorageId = dto.EvidencesStorageId;

        if (string.IsNullOrEmpty(evidenceStorageId))
        {
            return null;
        }

        var bytes = await blobStorage.GetIfExistsAsync(
            BlobStorageFolders.SignatureEvidences,
            evidenceStorageId
        );

        if (bytes == null)
        {
            return null;
        }

        var evidences = SignatureEvidencesModel.Deserialize(bytes);

        if (!evidences.HasAny())
        {
            return null;
        }

        var downloadLink = accessTicketProvider.GetDownloadLink(
            $"/api/documents/evidences/{evidenceStorageId}"
        );

        return mc.ToModel(
            evidences,
            dto.EvidencesSha256,
            bytes,
            hasPermissionToViewCompleteEvidences,
            downloadLink
        );
    }

    /// <summary>
    /// Validates a file that was uploaded before it became a document, looked up in the Uploads
    /// folder by FileId. A null or empty signer list is reported as PreUploadFileNotFound.
    /// Conversion uses the defaults, so there are no complete evidences and no masking.
    /// </summary>
    public async Task<List<SignerModel>> GetSignaturesInfoAsync(SignaturesInfoRequest request)
    {
        logger.LogTrace(
            "Validating signatures for file {FileId} mime type {MimeType} offset {Offset}",
            request.FileId,
            request.MimeType,
            request.Offset
        );

        var signersDto = await signatureService.GetSignersAsync(
            BlobStorageFolders.Uploads,
            request.FileId.ToString(),
            request.MimeType,
            true,
            null,
            false,
            request.Offset,
            request.SignatureType,
            request.SecurityContextId
        );

        if (signersDto == null || signersDto.Count == 0)
        {
            throw exception.Api(ErrorCodes.PreUploadFileNotFound);
        }

        logger.LogTrace(
            "End signature validation for file {FileId} mime type {MimeType} offset {Offset}",
            request.FileId,
            request.MimeType,
            request.Offset
        );

        return await convertSignersAsync(signersDto);
    }

    /// <summary>
    /// Resolves a public validation key in three steps: first a document, then a single document
    /// file, then the external scanner when it is enabled. The access check runs only when
    /// public-area validation is disabled. The configured masking applies to both the document and
    /// the file branches.
    /// </summary>
    public async Task<DocumentSignaturesInfoResponse> GetSignaturesInfoAsync(
        string key,
        string ipAddress,
        int? offset = null,
        string? ticket = null
    )
    {
        logger.LogTrace(
            "Validating signatures for key {Key} offset {Offset}",
            key,
            offset
        );

        Entities.Document doc = await documentRepository.SelectByKeyAsync(
            key,
            ipAddress,
            false,
            true,
            true,
            true
        );
        var maskedIdentifier = appGeneralConfig.MaskUserIdentifier;

        if (doc != null)
        {
            if (!appGeneralConfig.EnableDocumentValidationInThePublicArea)
            {
                await ensureCurrentUserHasAccessToDocumentAsync(doc);
            }

            // Envelope parts are loaded only for envelopes, so EnvelopeFiles stays null for
            // ordinary documents.
            List<DocumentFile> envelopeFiles = doc.IsEnvelope
                ? await documentFileRepository.SelectByDocumentIdAndTypeAsync(
                    doc.Id,
                    DocumentFileTypes.EnvelopePart
                )
                : null;

            var result = new DocumentSignaturesInfoResponse
            {
                Document = await getSignaturesInfoAsync(
                    doc,
                    false,
                    offset,
                    maskIdentifier: maskedIdentifier
                ),
                EnvelopeFiles = envelopeFiles?.ConvertAll(f => mc.ToModel(f)),
            };

            // The validation event is recorded only after signatures were read successfully; an
            // exception above skips it. File and scanner lookups record no event.
            await business.SaveEventAsync(
                doc,
                ipAddress,
                ticket,
                EventTypes.DocumentSignaturesValidation,
                flowActionService
            );

            logger.LogTrace(
                "Finished validating signatures for key {Key} offset {Offset} document {DocumentId}",
                key,
                offset,
                doc.Id
            );

            return result;
        }
        else
        {
            Entities.DocumentFile file = await documentFileRepository.SelectByKeyAsync(
                key,
                ipAddress
            );

            if (file != null)
            {
                if (!appGeneralConfig.EnableDocumentValidationInThePublicArea)
                {
                    await ensureCurrentUserHasAccessToDocumentAsync(file.Document);
                }

                return new DocumentSignaturesInfoResponse
                {
                    Document = await getSignaturesInfoAsync(file, maskIdentifier: maskedIdentifier),
                };
            }
            else
            {
                // With the scanner disabled, an unknown key gives the same DocumentNotFoundByKey
                // error as a failed scanner lookup.
                if (!scannerOptions.Value.IsEnabled())
                {
                    throw exception.Api(ErrorCodes.DocumentNotFoundByKey, new { Key = key });
                }

                DocumentLookupResponse scanResponse =
                    await scanService.GetScannedDocumentInfoAsync(key);
                // A successful scan lookup returns only the external validation page URL; no
                // signature data is produced here.
                if (scanResponse.Success)
                {
                    return new DocumentSignaturesInfoResponse
                    {
                        ExternalValidationPageUrl = scanResponse.ValidationUrl,
                    };
                }
                else
                {
                    throw exception.Api(ErrorCodes.DocumentNotFoundByKey, new { Key = key });
                }
            }
        }
    }

    /// <summary>
    /// With no HTTP context there is no principal, so the request fails as NotAuthenticated.
    /// Otherwise Read permission on the document is required.
    /// </summary>
    private async Task ensureCurrentUserHasAccessToDocumentAsync(Entities.Document doc)
    {
        var claims =
            httpContextAccessor.HttpContext?.User
            ?? throw exception.Api(ErrorCodes.NotAuthenticated);
        await authService.RequirePermissionAsync(claims, doc, Permissions.Read);
    }

    /// <summary>
    /// Internal signature view by document id. A document without a CMS storage id is rejected
    /// before the permission check runs. Complete evidences are included when the caller also holds
    /// Manage permission on the document, as tested by roleAuthorizationService.
    /// </summary>
    public async Task<DocumentSignaturesInfoModel> GetSignaturesInfoAsync(
        Guid id,
        ClaimsPrincipal claims
    )
    {
        var doc = await documentRepository.SelectByIdAsync(id, false);

        if (string.IsNullOrEmpty(doc.SignedDocument.CMSStorageId))
        {
            throw exception.Api(ErrorCodes.HasNoCMSStorageIdOnSignedDocument);
        }

        await authService.RequirePermissionAsync(claims, doc, Permissions.Read);

        return await getSignaturesInfoAsync(
            doc,
            roleAuthorizationService.HasPermission(claims, Permissions.Manage, doc)
        );
    }
}
