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
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Signature;

public class CompleteBatchSignaturesRequest
{

}

public class SignatureBatchArgumentsModel
{

}

public class ElectronicSignatureBatchArgumentsModel
{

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
