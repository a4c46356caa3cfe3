/*
 * Defines the data exchanged for document groups and their centralized signing. A create request
 * lists entries that each point at an existing document or describe a new one. The create response
 * returns one result per entry with its index, an existing/created flag, an id, an upload id,
 * missing anchors and attachments. Read models list a group's documents with their flow actions.
 * For centralized signing, a link request names document, action and user triples. A ticket
 * request resolves one user's access, and the signing-info model nests participants, their
 * per-document actions and overall completed and total counts.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.DocumentGroups;

public class CreateDocumentGroupRequest
{
    public string Description { get; set; }
    public List<CreateDocumentGroupDocumentRequest> Documents { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Nullable, so a group can be created without naming an organization.
    /// </summary>
    public Guid? OrganizationId { get; set; }
}

public class CreateDocumentGroupResponse
{
    public string Description { get; set; }
    public List<CreateDocumentGroupDocumentResult> Documents { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; }
}

public class CreateDocumentGroupDocumentResult
{
    public List<CreateAttachmentResult> Attachments { get; set; }
    /// <summary>
    /// Nullable, so a result can report an entry without a document id.
    /// </summary>
    public Guid? DocumentId { get; set; }
    public int Index { get; set; }
    public bool IsExisting { get; set; }
    /// <summary>
    /// Anchor names reported per document, kept as plain strings.
    /// </summary>
    public List<string> MissingAnchors { get; set; }
    public string UploadId { get; set; }
}

public class DocumentGroupModel
{
    public DateTimeOffset CreationDate { get; set; }
    public string Description { get; set; }
    public List<DocumentGroupDocumentModel> Documents { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; }
}

public class DocumentGroupDocumentModel
{
    public DateTimeOffset CreationDate { get; set; }
    public List<FlowActionModel> FlowActions { get; set; }
    public Guid Id { get; set; }
    public bool IsEnvelope { get; set; }
    public string Key { get; set; }
    public string Name { get; set; }
    public DocumentStatus Status { get; set; }
}

public class DocumentGroupCentralizedLinkRequest
{
    /// <summary>
    /// Each participant names one document, one flow action and one user, so a single link can
    /// cover actions across several documents of the group.
    /// </summary>
    public List<CentralizedLinkParticipant> Participants { get; set; }
}

public class DocumentGroupCentralizedTicketRequest
{
    /// <summary>
    /// FlowActionId is optional while UserId is required, the reverse of the single-document ticket
    /// request, which requires the flow action.
    /// </summary>
    public Guid? FlowActionId { get; set; }
    public string Ticket { get; set; }
    public Guid UserId { get; set; }
}

public class DocumentGroupCentralizedTicketResponse
{
    public string Ticket { get; set; }
    public string Url { get; set; }
}

public class DocumentGroupCentralizedSigningInfoModel
{
    /// <summary>
    /// CompletedCount and TotalCount are separate stored values; nothing here derives one from the
    /// other or checks that completed stays within total.
    /// </summary>
    public int CompletedCount { get; set; }
    public bool DigitalSignatureOnly { get; set; }
    public List<DocumentGroupCentralizedDocumentModel> Documents { get; set; }
    public string GroupName { get; set; }
    public bool IsTicketExpired { get; set; }
    public List<DocumentGroupCentralizedParticipantModel> Participants { get; set; }
    public int TotalCount { get; set; }
}

public class DocumentGroupCentralizedDocumentModel
{
    public Guid Id { get; set; }
    public bool IsEnvelope { get; set; }
    public bool IsPaused { get; set; }
    public string Key { get; set; }
    public string MimeType { get; set; }
    public string Name { get; set; }
    public DocumentStatus Status { get; set; }
}

public class DocumentGroupCentralizedParticipantModel
{
    public List<DocumentGroupCentralizedActionModel> Actions { get; set; }
    public string Identifier { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Stored as given; nothing in this class keeps it in step with the pending entries of Actions.
    /// </summary>
    public int PendingCount { get; set; }
    public Guid? UserId { get; set; }
}

public class DocumentGroupCentralizedActionModel
{
    /// <summary>
    /// Pairs with RuleUserId: an action tied to a rule user can be marked concluded by a different
    /// user of the same rule.
    /// </summary>
    public bool ConcludedByAnotherRuleUser { get; set; }
    public Guid DocumentId { get; set; }
    public Guid FlowActionId { get; set; }
    public bool RequiresElectronicSignature { get; set; }
    public Guid? RuleUserId { get; set; }
    public ActionStatus Status { get; set; }
    public int Step { get; set; }
    public FlowActionType Type { get; set; }
}

/// <summary>
/// An entry of a new group: either an existing document (DocumentId) or a document to create (Document), never both.
/// </summary>
public class CreateDocumentGroupDocumentRequest
{
    /// <summary>
    /// Nullable so it can stay null when the entry carries a Document to create instead.
    /// </summary>
    public Guid? DocumentId { get; set; }
    public CreateDocumentRequest Document { get; set; }
}
