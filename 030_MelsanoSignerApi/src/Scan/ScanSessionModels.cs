/*
 * Defines a scan session. The create request asks for a single- or multi-file session and gives a
 * relative return URL. The load response reports success and returns the scanned files with the
 * proposed signers.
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

namespace Melsano.Signer.Api.Scan;

public class LoadScanSessionResponse
{
    public List<ScannedFileModel> Files { get; set; }
    public List<ParticipantUserModel> Signers { get; set; }
    /// <summary>
    /// Files and Signers are read alongside this flag.
    /// </summary>
    public bool Success { get; set; }
}

public class ScannedFileModel
{
    public string ContentType { get; set; }
    public string DisplayName { get; set; }
    public Guid Id { get; set; }
    public string Location { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// A long, so sizes past the int range fit.
    /// </summary>
    public long Size { get; set; }
    public string Uid { get; set; }
}

public class CreateScanSessionRequest
{
    public bool Multifile { get; set; }
    /// <summary>
    /// Relative rather than absolute.
    /// </summary>
    public string RelativeReturnUrl { get; set; }
}
