/*
 * Replaces the file of a document that is still in progress with a new version. It generates the
 * new blob from the document's current signers, sign rules and tags, then clears the document's
 * reminders, externally signed signer actions and marks, resets its file, status and signature
 * fields and raises its version number. It then restarts the flow actions, reapplies
 * pre-positioned marks and the signature sheet, and can add a signer taken from a scanned file.
 * One SaveChangesAsync stores everything, and only after it are the notification jobs and, when
 * enabled, the Telrivik session cancel job queued.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// The state checks run in this order, so a document that is both paused and expired fails with
    /// DOCUMENT_PAUSED.
    /// </summary>
    public async Task ReplaceDocumentVersionAsync(Document doc, DocumentAddVersionRequest request)
    {
        if (doc.IsPaused)
            throw exception.Api(ErrorCodes.DOCUMENT_PAUSED);

        if (doc.IsConcluded)
            throw exception.Api(ErrorCodes.DOCUMENT_CONCLUDED);

        if (doc.IsCanceled)
            throw exception.Api(ErrorCodes.DOCUMENT_CANCELED);

        if (doc.IsExpired)
            throw exception.Api(ErrorCodes.DOCUMENT_EXPIRED);

        var file = request.File;
        var isFileScanned = request.IsFileScanned;
        // Signers are read from the flow actions before the externally signed ones are removed
        // below, so the blob generation still receives them.
        var signers = doc.FlowActions.OfType<Entities.Signer>().Select(toNewVersionSignerDto).ToList();
        var signRules = doc.FlowActions.OfType<SignRule>().Select(st => new SignRuleDto(st, mc)).ToList();
        // The incoming file takes the document's existing key before its blob info is generated.
        file.Key = doc.Key;
        // A null tag list stays null.
        var docTags = doc.DocumentTags?.ConvertAll(d => new DocumentTagData()
        {
            Id = d.Id,
            Label = d.Label,
            Value = d.Value,
    });

        var info = await GenerateBlobInfoAndKeyInternalAsync(
            file,
            signers,
            signRules,
            doc.Type,
            request.AdditionalInfo,
            docTags,
            null,
            await documentMarkService.GetValidationStampConfigAsync(doc.SubscriptionId),
            false,
            doc.SubscriptionId);

        var blobInfo = info.blobInfo;
        var docKey = info.key;
        // A null isSigned counts as no pre-existing signatures.
        var detectedPreExistingSignatures = info.isSigned == true;

        await reminderService.RemoveDocumentReminders(doc);

        var externalSigners = doc.FlowActions
            .OfType<Entities.Signer>()
            .Where(s => s.ExternallySigned)
            .ToList();

        if (externalSigners.Count > 0)
        {
            await flowActionService.RemoveDocumentActionsAsync(doc, externalSigners.ConvertAll(es => es.Id));
        }

        if (doc.DocumentMarks.Count > 0) 
            dbContext.RemoveRange(doc.DocumentMarks);

        // The latest version row takes the signed CMS storage id before the document's own id is
        // cleared below. Reversing these steps would copy null into the previous version.
        var latestDoc = await documentRepository.GetLatestVersionByDocumentIdAsync(doc.Id);
        if (latestDoc != null)
            latestDoc.CMSStorageId = doc.SignedDocument.CMSStorageId;

        doc.Filename = file.Name;
        doc.FileSize = blobInfo.Length;
        doc.MimeType = file.ContentType;
        doc.ChecksumMd5 = blobInfo.Checksum;
        doc.FileStorageId = blobInfo.Name;
        doc.SignedDocument.CMSStorageId = null;
        doc.Status = DocumentStatus.Pending;
        doc.UpdateDate = DateTimeOffset.Now;
        doc.IsScanned = isFileScanned;
        doc.HasDetectedPreExistingSignatures = detectedPreExistingSignatures;
        doc.StatusUpdateReason = null;
        doc.StatusUpdatedById = null;
        doc.SignatureHash = null;
        // The counter is raised before the DocumentVersion row is built, so the row records the
        // new number: a document at version 3 moves to 4, and the row stores 4.
        doc.Version++;

        var documentVersion = new DocumentVersion()
        {
            Id = Guid.NewGuid(),
            Version = doc.Version,
            DocumentId = doc.Id,
            FileStorageId = doc.FileStorageId,
            ChecksumMd5 = doc.ChecksumMd5,
            CreationDate = DateTimeOffset.Now,
            Filename = doc.Filename,
            FileSize = doc.FileSize,
            MimeType = doc.MimeType
        };

        // This list is extended further down with the notifications built from the participants
        // dictionary.
        var notifications = await notificationService.NotifyDocumentVersionAddedAsync(doc, doc.Name, business.CurrentAgent);

        var dic = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
        // The participants returned by the restart fill the dictionary, which
        // CreateNotificationsAsync later turns into notifications.
        var participants = flowActionService.RestartDocumentFlowActions(doc, request.DisablePendingActionNotifications);

        updateNotificationDictionary(doc, participants, dic);

        // A null list gives a null count, so the comparison is false and the block is skipped.
        // Marks whose FlowActionId matches no action on the document are ignored.
        if (request.PrePositionedMarks?.Count > 0)
        {
            foreach (var marks in request.PrePositionedMarks)
            {
                var flowAction = doc.FlowActions.FirstOrDefault(f => f.Id == marks.FlowActionId);

                if (flowAction != null)
                    flowActionService.UpdateFlowActionDocumentMarks(doc, flowAction, marks.PrePositionedDocumentMarks);
            }
        }

        // Pre-positioning is validated before the sheet is applied. The footnote check runs only
        // after it.
        await signatureSheetService.ValidatePrePositioningAsync(doc, doc.Subscription);
        await signatureSheetService.ApplyAsync(doc, doc.Subscription);

        await signatureSheetService.ValidateMarksTheFootnoteCannotCarryAsync(doc, doc.Subscription);

        // The scanned-file signer is added after the flow actions are restarted and the signature
        // sheet is applied.
        if (isFileScanned)
        {
            var participantFromScannedFile = await getParticipantFromScannedFileAsync(file);
            var signerFromScannedFile = await buildExternalSignatureSignerAsync(participantFromScannedFile);
            await dbContext.Signers.AddAsync(signerFromScannedFile);
            doc.FlowActions.Add(signerFromScannedFile);
        }

        business.AddEvent(EventTypes.DocumentNewVersionCreated, doc);

        dbContext.DocumentVersions.Add(documentVersion);

        // This is the same list object, not a copy, so AddRange also grows notifications.
        var otherNotifications = notifications;
        var newNotifications = await notificationService.CreateNotificationsAsync(dic, false);

        otherNotifications.AddRange(newNotifications);

        // Reminders for pending actions are skipped when the request disables those notifications.
        if (!request.DisablePendingActionNotifications)
            await reminderService.CreateForPendingActionsAsync(doc);

        await dbContext.SaveChangesAsync();

        // Jobs are queued only after the save returns, so a failed save queues none.
        otherNotifications.ForEach(n => jobScheduler.Enqueue(n));

        // The cancel job covers this document within its subscription.
        if (telrivikConfig.Enabled)
        {
            jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, null, JobCancellationToken.Null));
        }
    }

    /// <summary>
    /// A signer of the document as the new version's stamp lists it (written from its caller): named and identified as
    /// the account is, with what the action allows.
    /// </summary>
    private SignerDto toNewVersionSignerDto(Entities.Signer signer)
        => new(signer.User, signer.AllowElectronicSignature, signer.AllowTelrivikSignature, signer.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType());
}
