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

/// <summary>
/// The user's credentials whose certificates are asked for.
/// </summary>
public class CscUserCertificatesRequest
{
    public List<string> CredentialIds { get; set; }
}

public class CscUserCertificatesResponse
{
    public List<CscCertificateModel> Certificates { get; set; }
}

/// <summary>
/// The user's credentials at the provider and the provider's page where the user authorizes their use (its
/// callback hands the authorization code back to the opener).
/// </summary>
public class CscUserCredentialsResponse
{
    public List<string> CredentialIds { get; set; }

    public string AuthorizationUrl { get; set; }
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

/// <summary>
/// A certificate signature start with the certificate of the given credential.
/// </summary>
public class CscStartSignatureRequest : StartSignatureRequest
{
    public string CredentialId { get; set; }
}

public class PublicCscStartSignatureRequest
{
    public Guid FlowActionId { get; set; }
    public string Ticket { get; set; }
    public Guid UserId { get; set; }
    public string CredentialId { get; set; }
}

public class TermsOfUseStartCscSignatureRequest
{
    public int VersionId { get; set; }
    public string CredentialId { get; set; }
}

/// <summary>
/// Completes a started signature: the provider signs the started hash with the credential, on the user's
/// authorization code (from the provider's callback).
/// </summary>
public class CscCompleteSignatureRequest
{
    public string CredentialId { get; set; }
    public string Code { get; set; }
    public byte[] ToSignHash { get; set; }
    public string Token { get; set; }
    public SignatureEvidencesFromClientModel Evidences { get; set; }
}

/// <summary>
/// A certificate signature batch signed with the certificate of the given credential.
/// </summary>
public class CscSignatureBatchCreationRequest : CreateSignatureBatchRequest
{
    public string CredentialId { get; set; }
}

/// <summary>
/// Completes a CSC signature batch: the provider signs its prepared hashes on the user's authorization code.
/// </summary>
public class CscSignatureBatchCompletionRequest
{
    public string Code { get; set; }
    public SignatureEvidencesFromClientModel Evidences { get; set; }
    public bool SendNotifications { get; set; }
}

public class CscSignatureBatchArgumentsModel
{
    public string CredentialId { get; set; }
    public string Provider { get; set; }
}

/// <summary>
/// Uploaded files to sign at once with the certificate of the given credential.
/// </summary>
public class CscFastSignatureBatchStartRequest
{
    public string CredentialId { get; set; }
    public List<SignatureFileModel> Files { get; set; }
    public int? UserTimeZoneOffset { get; set; }
    public string Title { get; set; }
}

/// <summary>
/// The started files with their tokens and, in the same order, the hashes the provider signs.
/// </summary>
public class CscFastSignatureBatchStartResponse
{
    public List<BatchFileToSignModel> Files { get; set; }
    public List<byte[]> ToSignHashes { get; set; }
}

public class CscFastSignatureBatchCompletionRequest
{
    public string CredentialId { get; set; }
    public string Code { get; set; }
    public List<BatchFileToSignModel> Files { get; set; }
    public List<byte[]> ToSignHashes { get; set; }
    public Guid? FolderId { get; set; }
    public string NewFolderName { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public List<NotifiedEmailData> NotifiedEmailsData { get; set; }
    public Guid? OrganizationId { get; set; }
    public string Title { get; set; }
}

public class CscFastSignatureBatchCompletionResponse
{
    public List<CompleteFastSignatureResponse> Results { get; set; }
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
