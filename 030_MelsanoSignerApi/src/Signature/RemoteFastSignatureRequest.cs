using Melsano.Signer.Api.Documents;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Attempt-saving and notification options shared by the remote fast signature requests; this
    /// class carries no file.
    /// </summary>
    public class BaseRemoteFastSignatureRequest
    {
        /// <summary>
        /// Optional organization id to save the attempt, if empty, will be saved to personal cabinet.
        /// </summary>
        public Guid? OrganizationId { get; set; }

        /// <summary>
        /// Optionally save attempt to an existing folder
        /// </summary>
        public Guid? FolderId { get; set; }

        /// <summary>
        /// Optionally create a new folder to save attempt
        /// </summary>
        public string NewFolderName { get; set; }

        /// <summary>
        /// Offset of user time zone in relation to UTC.
        /// </summary>
        public int? UserTimeZoneOffset { get; set; }

        /// <summary>
        /// E-mail addresses of participants to notify. A maximum of 5 emails is accepted.
        /// </summary>
        [Attributes.EmailAddressList]
        [Obsolete("Use NotifiedEmailsData")]
        public List<string> NotifiedEmails { get; set; }

        /// <summary>
        /// E-mail addresses of participants to notify. A maximum of 5 emails is accepted.
        /// </summary>
        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }

        /// <summary>
        /// Display title for the attempt.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Runs after JSON deserialization, so code that still reads the obsolete NotifiedEmails
        /// also sees addresses sent only as NotifiedEmailsData.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            // A non-empty NotifiedEmails sent by the caller wins, and NotifiedEmailsData is then
            // not merged into it.
            if (NotifiedEmails == null || NotifiedEmails.Count == 0)
            {
                // When the data list is null, NotifiedEmails stays as it arrived, either null or
                // empty.
                if (NotifiedEmailsData != null)
                {
                    // Copies the Email of each entry in order. An empty data list gives an empty
                    // NotifiedEmails.
                    NotifiedEmails = NotifiedEmailsData.ConvertAll(e => e.Email);
                }
            }
#pragma warning restore CS0612 // Type or member is obsolete
        }
    }

    /// <summary>
    /// Remote fast request that also carries the required file to sign.
    /// </summary>
    public class RemoteFastSignatureRequest : BaseRemoteFastSignatureRequest
    {
        /// <summary>
        /// The file response.
        /// </summary>
        [Required]
        public SignatureFileModel File { get; set; }
    }
}
