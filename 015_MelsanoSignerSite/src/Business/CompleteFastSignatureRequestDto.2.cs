/*
 * Carries the data needed to complete a fast signature: the uploaded file, the signature bytes, a
 * token, an optional destination organization or folder (or a new folder name), addresses to
 * notify and a title. The data annotations mark file, signature and token as required and check
 * the email list. It can be built from a single completion request, or from one file of a batched
 * CSC completion combined with that file's signed hash.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes.Dto;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Business
{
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
        public List<string> NotifiedEmails { get; set; }

        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }

        public string Title { get; set; }


        /// <summary>
        /// Copies every field one to one; the lists and the signature array are reference types, so
        /// the DTO shares them with the request rather than holding copies.
        /// </summary>
        public CompleteFastSignatureRequestDto(CompleteFastSignatureRequest fastSignatureRequest)
        {
            this.File = fastSignatureRequest.File;
            this.Signature = fastSignatureRequest.Signature;
            this.Token = fastSignatureRequest.Token;
            this.OrganizationId = fastSignatureRequest.OrganizationId;
            this.FolderId = fastSignatureRequest.FolderId;
            this.NewFolderName = fastSignatureRequest.NewFolderName;
            this.NotifiedEmails = fastSignatureRequest.NotifiedEmails;
            this.NotifiedEmailsData = fastSignatureRequest.NotifiedEmailsData;
            this.Title = fastSignatureRequest.Title;
        }

        /// <summary>
        /// The file and token come from the per-file entry and the signature from its signed hash.
        /// The destination, notifications and title come from the batch-wide request, so DTOs built
        /// for different files of one request all share those values.
        /// </summary>
        public CompleteFastSignatureRequestDto(CscFastSignatureBatchCompletionRequest request, BatchFileToSignModel fileToSign, CscSignedHashDto signedHash)
        {
            this.File = fileToSign.File;
            this.Signature = signedHash.Signature;
            this.Token = fileToSign.Token;
            this.OrganizationId = request.OrganizationId;
            this.FolderId = request.FolderId;
            this.NewFolderName = request.NewFolderName;
            this.NotifiedEmails = request.NotifiedEmails;
            this.NotifiedEmailsData = request.NotifiedEmailsData;
            this.Title = request.Title;
        }
    }
}
