/*
 * Gathers the request and response shapes of the document endpoints: generation from a template
 * and data file, batch runs, edits, meetings, centralized and shared links, moves, restoration,
 * expiration and pending counts. Most classes are plain property bags. BatchStepResult accumulates
 * per-document ItemResultModel entries across batch runs. DocumentRecentPendingParameters turns
 * its one filter into a full document list query. Nullable members mark values a caller may leave
 * unset.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Documents;

/// <summary>
/// Extends the common creation details with a template upload, a data upload and attachments, so
/// generated documents share the same creation settings.
/// </summary>
public class GenerateDocumentsRequest : CreateDocumentDetails
{
    public List<Attachments.AttachmentUploadModel> Attachments { get; set; }
    public UploadModel DataFile { get; set; }
    public UploadModel TemplateFile { get; set; }
}

/// <summary>
/// Both constructors leave Results as a fresh list, so Add and AddRange work at once. Assigning
/// null through the setter would make them throw.
/// </summary>
public class BatchStepResult<T>
{
    public BatchStepResult()
    {
        Results = new List<ItemResultModel<T>>();
    }

    /// <summary>
    /// A copy of the results of an earlier run, to which the next run's results are added.
    /// </summary>
    public BatchStepResult(BatchStepResult<T> previous)
    {
        // Builds a new list seeded with the earlier items. If previous has 3 results and one more
        // is added, this instance holds 4 while previous.Results still holds 3. A null previous,
        // or one with null Results, starts empty.
        Results = new List<ItemResultModel<T>>(previous?.Results ?? new List<ItemResultModel<T>>());
    }

    public List<ItemResultModel<T>> Results { get; set; }

    public void Add(ItemResultModel<T> item) => Results.Add(item);

    /// <summary>
    /// Adds the results of another step (none when it is null).
    /// </summary>
    public void AddRange(BatchStepResult<T> other) => Results.AddRange(other?.Results ?? []);
}

public class BatchDocumentsModel
{
    /// <summary>The ongoing batch.</summary>
    public Guid BatchId { get; set; }

    /// <summary>The requested documents the batch holds.</summary>
    public List<Guid> DocumentIds { get; set; }
}

public class BatchOnGoingDocumentsRequest
{
    public List<Guid> DocumentIds { get; set; }
}

public class UpdateDocumentInformationsRequest : BaseDocumentExpirationDateRequest
{
    /// <summary>
    /// Nullable, so an update can leave the access validation type unset.
    /// </summary>
    public DocumentAccessValidationType? AccessValidationType { get; set; }
    /// <summary>
    /// Tags are edited through three separate lists: new tag data to add, ids to delete and full
    /// tag models to change.
    /// </summary>
    public List<DocumentTagData> AddedTags { get; set; }
    public List<Guid> DeletedTagIds { get; set; }
    public string Description { get; set; }
    public List<DocumentTagModel> EditedTags { get; set; }
    public DateTimeOffset? ExpirationDate { get; set; }
    public string Name { get; set; }
}

public class DocumentPendingFlowActionsRequest
{
    public List<Guid> DocumentIds { get; set; }
}

public class DocumentPendingFlowActionsResponse
{
    public DocumentPendingFlowActionsResponse()
    {
    }

    /// <summary>
    /// Keeps the given list itself rather than a copy, so later changes to that list show through
    /// Actions. The parameterless constructor leaves Actions null.
    /// </summary>
    public DocumentPendingFlowActionsResponse(List<FlowActionUserNamesModel> actions)
    {
        Actions = actions;
    }

    public List<FlowActionUserNamesModel> Actions { get; set; }
}

public class MeetingModel
{
    public DateTimeOffset Date { get; set; }
    public Guid Id { get; set; }
    public bool IsRecordingProcessed { get; set; }
}

public class ZoomCreateMeetingResponse
{
    /// <summary>
    /// The meeting's id at Zoom (the site stores it as the external meeting id).
    /// </summary>
    public string Id { get; set; }
}

/// <summary>
/// Names the participant by email address and identifier. RemoveAll is a separate flag carried
/// alongside them.
/// </summary>
public class RemoveParticipantSignatureRequest : IActionInfo
{
    public string EmailAddress { get; set; }
    public string Identifier { get; set; }
    public bool RemoveAll { get; set; }
}

public class CentralizedLinkRequest
{
    public List<CentralizedLinkParticipant> Participants { get; set; }
}

public class CentralizedLinkResponse
{
    public string Url { get; set; }
}

/// <summary>
/// Single-document counterpart of the group signing-info model: one document with its status and
/// paused flag at the top level, and a flat participant list with one entry per flow action.
/// </summary>
public class CentralizedSigningInfoModel
{
    public int CompletedCount { get; set; }
    public bool DigitalSignatureOnly { get; set; }
    public DocumentInfoModel Document { get; set; }
    public DocumentStatus DocumentStatus { get; set; }
    public bool IsDocumentPaused { get; set; }
    public bool IsTicketExpired { get; set; }
    public List<CentralizedParticipantModel> Participants { get; set; }
    public int TotalCount { get; set; }
}

public class CentralizedParticipantModel
{
    public Guid FlowActionId { get; set; }
    public string Identifier { get; set; }
    public string Name { get; set; }
    public bool RequiresElectronicSignature { get; set; }
    public Guid? RuleUserId { get; set; }
    public ActionStatus Status { get; set; }
    public int Step { get; set; }
    public FlowActionType Type { get; set; }
}

/// <summary>
/// Requires the flow action and leaves the rule user optional.
/// </summary>
public class CentralizedParticipantTicketRequest
{
    public Guid FlowActionId { get; set; }
    public Guid? RuleUserId { get; set; }
    public string Ticket { get; set; }
}

public class CentralizedParticipantTicketResponse
{
    public string Ticket { get; set; }
    public string Url { get; set; }
}

public class DocumentSignaturesInfoResponse
{
    public DocumentSignaturesInfoModel Document { get; set; }
    public List<DocumentFileModel> EnvelopeFiles { get; set; }
    public string ExternalValidationPageUrl { get; set; }
}

public class DocumentSignaturesInfoModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public DocumentTypes? Type { get; set; }
    public bool IsConcluded { get; set; }
    public List<SignerModel> Signers { get; set; }
}

/// <summary>
/// Filters of the recent pending documents list: the pending documents of the user, or only those
/// waiting on the user's own action.
/// </summary>
public class DocumentRecentPendingParameters
{
    public bool? PendingForMe { get; set; }

    /// <summary>
    /// The document list filters of the same query (not concluded, pending), as the pending counts use them.
    /// </summary>
    public DocumentListParameters ToDocumentListParam()
    {
        return new DocumentListParameters
        {
            IsConcluded = false,
            Status = DocumentFilterStatus.Pending,
            PendingForMe = PendingForMe,
        };
    }
}

public class DocumentRecentCountResponse
{
    /// <summary>
    /// Two independent counts; nothing here ties TotalPendingForMe to TotalPending.
    /// </summary>
    public int TotalPending { get; set; }
    public int TotalPendingForMe { get; set; }
}

public class DocumentRecentResponse
{
    public List<DocumentModel> Documents { get; set; }
    public int Total { get; set; }
}

public class PublicMultiActionInfoModel
{
    public List<PublicActionInfoModel> ActionInfo { get; set; }
    public bool IsTicketExpired { get; set; }
}

public class DocumentNotifiedEmailsEditRequest
{
    /// <summary>
    /// Two parallel forms of the notified list, plain address strings and richer NotifiedEmailData
    /// entries, both sent in one edit.
    /// </summary>
    public List<string> Emails { get; set; }
    public List<NotifiedEmailData> EmailsData { get; set; }
}

public class MoveDocumentRequest
{
    /// <summary>
    /// FolderId and NewFolderName travel together, so a request can name either a target folder or
    /// a new folder name.
    /// </summary>
    public Guid FolderId { get; set; }
    public string NewFolderName { get; set; }
    public Guid OrganizationId { get; set; }
}

public class MoveDocumentBatchRequest
{
    /// <summary>
    /// Batch form of the move request: the same folder fields applied to every listed document id.
    /// </summary>
    public List<Guid> Documents { get; set; }
    public Guid FolderId { get; set; }
    public string NewFolderName { get; set; }
    public Guid OrganizationId { get; set; }
}

public class ActionUrlRequest : IActionInfo
{
    public string EmailAddress { get; set; }
    public Guid? FlowActionId { get; set; }
    public string Identifier { get; set; }
    public bool RequireEmailAuthentication { get; set; }
}

public class ActionUrlResponse
{
    public string EmbedUrl { get; set; }
    public string Url { get; set; }
}

public class CancelDocumentRequest
{
    public string Reason { get; set; }
}

public class ShareLinkRequest
{
    /// <summary>The form of the document the link serves (the original, the signed file...).</summary>
    public DocumentTicketType Type { get; set; }
}

public class ShareLinkModel
{
    public string Url { get; set; }
}

public class InstanceTotalDocumentsResponse
{
    public int TotalDocuments { get; set; }
    public int TotalEnvelopes { get; set; }
}

public class CreateDocumentsDataModel : CreateDocumentDetails
{
    /// <summary>
    /// Both positioning options are nullable, so a caller can leave them unset, while
    /// AllowOperators is a plain flag that defaults to false.
    /// </summary>
    public AutomaticSignaturePositioningModes? AutomaticSignaturePositioning { get; set; }
    public bool? SignerPositioningEnabled { get; set; }
    public bool AllowOperators { get; set; }
}

public class PostDocumentFilesRequest
{
    public List<FileUploadModel> Files { get; set; }
}

/// <summary>
/// CreateRestorationBatchRequest below carries the same two fields plus a restoration type.
/// </summary>
public class RestoreDocumentStatusRequest
{
    public List<Guid> Ids { get; set; }
    public bool RemoveExpirationDateForExpiredDocs { get; set; }
}

public class CreateRestorationBatchRequest
{
    public List<Guid> Ids { get; set; }
    public bool RemoveExpirationDateForExpiredDocs { get; set; }
    public DocumentRestorationTypes Type { get; set; }
}

public class ScheduleExpireDocumentsRequest
{
    public List<Guid> DocumentIds { get; set; }

    /// <summary>When the expiration job runs (it expires those whose expiration date has come).</summary>
    public DateTimeOffset ExpirationDate { get; set; }
}

/// <summary>
/// Success, Error and Result are independent fields; nothing here stops Error from being set on a
/// success or Result from being set on a failure.
/// </summary>
public class ItemResultModel<T>
{
    public Guid DocumentId { get; set; }
    public string Error { get; set; }
    public T Result { get; set; }
    public bool Success { get; set; }
}

public class EvidenceFileModel
{
    /// <summary>
    /// Holds the whole file in memory as a byte array, sent with its MIME type.
    /// </summary>
    public byte[] Content { get; set; }
    public string MimeType { get; set; }
}

public class CentralizedLinkParticipant
{
    public Guid DocumentId { get; set; }
    public Guid FlowActionId { get; set; }
    public Guid UserId { get; set; }
}

public class FlowActionUserNamesModel
{
    public Guid DocumentId { get; set; }
    public FlowActionType Type { get; set; }
    public List<string> Names { get; set; }
}

public class ElectronicSignatureBatchModel : DocumentBatchModel
{
    /// <summary>
    /// Eight independent requirement flags for the batch, each defaulting to false, so an unset
    /// flag adds no requirement.
    /// </summary>
    public bool RequireSms { get; set; }
    public bool RequireWhatsapp { get; set; }
    public bool RequireAuthenticatorApp { get; set; }
    public bool RequireSelfie { get; set; }
    public bool RequireDatavalid { get; set; }
    public bool RequirePix { get; set; }
    public bool RequireLiveness { get; set; }
    public bool RequireIdScan { get; set; }
}

/// <summary>
/// A document the signed-in user can sign in a batch, with the action they sign it by.
/// </summary>
public class BatchDocumentList
{
    public Guid DocumentId { get; set; }

    public Guid FlowActionId { get; set; }
}
