/*
 * Gathers what completing a fast signature needs: the uploaded file, its signature bytes and
 * token, plus optional organization, folder, title and notification recipients. It is filled
 * either from a single completion request or from one file of a batch completion.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes.Dto;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Business;

public class CompleteFastSignatureRequestDto
{
    [Required]
    public FileUploadModel File { get; set; }

    [Required]
    public byte[] Signature { get; set; }

    [Required]
    public string Token { get; set; }

    public Guid? OrganizationId { get; set; }

    public Guid? FolderId { get; set; }

    public string NewFolderName { get; set; }

    [EmailAddressList]
    public List<string>? NotifiedEmails { get; set; }

    public List<NotifiedEmailData>? NotifiedEmailsData { get; set; }

    public string? Title { get; set; }

    /// <summary>
    /// Copies each value one-to-one; the byte array and lists are shared by reference with the
    /// source request, not cloned.
    /// </summary>
    public CompleteFastSignatureRequestDto(CompleteFastSignatureRequest fastSignatureRequest)
    {
        File = fastSignatureRequest.File;
        Signature = fastSignatureRequest.Signature;
        Token = fastSignatureRequest.Token;
        OrganizationId = fastSignatureRequest.OrganizationId;
        FolderId = fastSignatureRequest.FolderId;
        NewFolderName = fastSignatureRequest.NewFolderName;
        NotifiedEmails = fastSignatureRequest.NotifiedEmails;
        NotifiedEmailsData = fastSignatureRequest.NotifiedEmailsData;
        Title = fastSignatureRequest.Title;
    }

    /// <summary>
    /// File and token come from the batch entry and the signature from its signed hash, while
    /// destination, title and notifications come from the shared batch request, so every file in
    /// the batch gets the same ones.
    /// </summary>
    public CompleteFastSignatureRequestDto(CscFastSignatureBatchCompletionRequest request, BatchFileToSignModel fileToSign, CscSignedHashDto signedHash)
    {
        File = fileToSign.File;
        Signature = signedHash.Signature;
        Token = fileToSign.Token;
        OrganizationId = request.OrganizationId;
        FolderId = request.FolderId;
        NewFolderName = request.NewFolderName;
        NotifiedEmails = request.NotifiedEmails;
        NotifiedEmailsData = request.NotifiedEmailsData;
        Title = request.Title;
    }
}
