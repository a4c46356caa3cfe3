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

namespace Melsano.Signer.Api.Csc;

public class CscUserCertificatesRequest
{

}

public class CscUserCertificatesResponse
{

}

public class CscUserCredentialsResponse
{

}

public class CscCertificateModel
{
    public string CertificateAuthority { get; set; }
    public string CompanyIdentifier { get; set; }
    public string CompanyName { get; set; }
    public string CredentialId { get; set; }
    public string Email { get; set; }
    public string HolderIdentifier { get; set; }
    public string HolderName { get; set; }
    public bool IsExpired { get; set; }
    public string Thumbprint { get; set; }
    public DateTimeOffset ValidityEndDate { get; set; }
    public DateTimeOffset ValidityStartDate { get; set; }
}

public class AuthenticationChallengeModel
{
    public byte[] Challenge { get; set; }
    public byte[] ChallengeHash { get; set; }
    public string DigestAlgorithm { get; set; }
    public string DigestAlgorithmOid { get; set; }
}

public class CscStartSignatureRequest
{

}

public class PublicCscStartSignatureRequest
{
    public Guid FlowActionId { get; set; }
    public string Ticket { get; set; }
    public Guid UserId { get; set; }
}

public class TermsOfUseStartCscSignatureRequest
{

}

public class CscCompleteSignatureRequest
{

}

public class CscSignatureBatchCreationRequest
{

}

public class CscSignatureBatchCompletionRequest
{

}

public class CscSignatureBatchArgumentsModel
{
    public string CredentialId { get; set; }
    public string Provider { get; set; }
}

public class CscFastSignatureBatchStartRequest
{

}

public class CscFastSignatureBatchStartResponse
{

}

public class CscFastSignatureBatchCompletionRequest
{
    public Guid? FolderId { get; set; }
    public string NewFolderName { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public List<NotifiedEmailData> NotifiedEmailsData { get; set; }
    public Guid? OrganizationId { get; set; }
    public string Title { get; set; }
}

public class CscFastSignatureBatchCompletionResponse
{

}

public class BatchFileToSignModel
{
    public FileUploadModel File { get; set; }
    public string Token { get; set; }
}

public class BatchDocumentToSignModel
{
    public Guid DocumentId { get; set; }
    public byte[] ToSignHash { get; set; }
    public string Token { get; set; }
}

public class DocumentSignatureModel
{
    public Guid DocumentId { get; set; }
    public byte[] Signature { get; set; }
    public string Token { get; set; }
}
