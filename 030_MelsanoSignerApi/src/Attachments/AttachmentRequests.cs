/*
 * A create request wraps a list of attachment uploads, and its response lists
 * CreateAttachmentResult entries. An attachment edit changes only the IsPrivate flag.
 */
using System;
using System.Collections.Generic;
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

namespace Melsano.Signer.Api.Attachments;

public class CreateAttachmentsRequest
{
    public List<AttachmentUploadModel> Attachments { get; set; }
}

public class CreateAttachmentsResponse
{
    public List<CreateAttachmentResult> Attachments { get; set; }
}

public class AttachmentEditModel
{
    public bool IsPrivate { get; set; }
}
