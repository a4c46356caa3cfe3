using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// The signer's signatures of the hashes a certificate signature batch prepared (its prepared documents), with
/// the evidences and the notification choice its completion keeps.
/// </summary>
public class CompleteBatchSignaturesRequest
{
    public List<DocumentSignatureModel> Signatures { get; set; }

    public SignatureEvidencesFromClientModel Evidences { get; set; }

    public bool SendNotifications { get; set; }
}

/// <summary>
/// What a certificate signature batch was created with: its documents and, for a batch signed through a CSC
/// provider, the provider and credential that sign it.
/// </summary>
public class SignatureBatchArgumentsModel
{
    public List<DocumentFlowActionModel> Documents { get; set; }

    public CscSignatureBatchArgumentsModel Csc { get; set; }
}

/// <summary>
/// The documents an electronic signature batch was created with.
/// </summary>
public class ElectronicSignatureBatchArgumentsModel
{
    public List<DocumentFlowActionModel> Documents { get; set; }
}

public class EvidenceSelfieModel
{
    public string ContentB64 { get; set; }
    public Guid Id { get; set; }
    public string MimeType { get; set; }
    public DatavalidSelfieValidationResponse ValidationResponse { get; set; }
}

public class EvidencePixModel
{
    public string ChargeId { get; set; }
    public string EndToEndId { get; set; }
    public string PayerMessage { get; set; }
    public DateTimeOffset PaymentDate { get; set; }
    public string PixKey { get; set; }
    public string QrCodeText { get; set; }
}

public class PublicElectronicSignatureLivenessTokenRequest
{
    public string Ticket { get; set; }
}
