using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Document print folder creator
    /// </summary>
    public class DocumentFolderCreatorDto
    {
        /// <summary>
        /// Document Id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Print folder id
        /// </summary>
        public Guid? FolderId { get; set; }
        /// <summary>
        /// Document creator user id
        /// </summary>
        public Guid CreatedById { get; set; }
        /// <summary>
        /// Document status
        /// </summary>
        public string StatusCode { get; set; }
        /// <summary>
        /// Last update date
        /// </summary>
        public DateTime UpdateDateUtc { get; set; }
    }
}
