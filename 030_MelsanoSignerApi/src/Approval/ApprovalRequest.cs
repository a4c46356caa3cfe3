/*
 * An approval names an optional flow action by nullable Guid. It can also carry an uploaded
 * initials image and the positions where the signature initials are marked.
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

namespace Melsano.Signer.Api.Approval;

public class ApprovalRequest
{
    public Guid? FlowActionId { get; set; }
    public ImageUploadModel InitialsImage { get; set; }
    public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
}
