/*
 * Defines the data of a marks session, where signature positions are placed on uploaded files
 * before a document exists. The create request sends the files, per-action participant and mark
 * settings, an envelope flag, an optional organization and the signature type. The response
 * returns the session id and an embed URL. The session model and MarksSessionData carry the placed
 * marks as an untyped Data object, along with upload tickets naming each file's id and location.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.DocumentMark;

public class MarksSessionCreateRequest
{
    public List<UploadModel> Files { get; set; }
    public List<FlowActionPositionModel> FlowActions { get; set; }
    public bool IsEnvelope { get; set; }
    public Guid? OrganizationId { get; set; }
    public SignatureTypes SignatureType { get; set; }
}

public class MarksSessionCreateResponse
{
    public string EmbedUrl { get; set; }
    public Guid Id { get; set; }
}

public class MarksSessionModel
{
    /// <summary>
    /// Typed as object, so whatever shape the serializer produced passes through here without being
    /// checked.
    /// </summary>
    public object Data { get; set; }
    public List<UploadTicketModel> Files { get; set; }
    public Guid Id { get; set; }
}

public class MarksSessionData
{
    public object Data { get; set; }
}

public class FlowActionPositionModel
{
    /// <summary>
    /// Nullable, so an action can leave the required count unset.
    /// </summary>
    public int? NumberRequiredActions { get; set; }
    public List<PrePositionedDocumentMarkModel> PrePositionedMarks { get; set; }
    public string RuleName { get; set; }
    public SignatureInitialsModes? SignatureInitialsMode { get; set; }
    public FlowActionType Type { get; set; }
    public ParticipantUserModel User { get; set; }
}

public class UploadTicketModel
{
    public string Id { get; set; }
    public string Location { get; set; }
}
