namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Plain carrier with no validation: StatusCode starts null and UpdateDateUtc starts at
    /// DateTime.MinValue until assigned.
    /// </summary>
    public class DocumentFolderCreatorDto
    {
        public Guid Id { get; set; }

        /// <summary>
        /// This may be null
        /// </summary>
        public Guid? FolderId { get; set; }

        /// <summary>
        /// Agent. Id (not to confuse with User.Id)
        /// </summary>
        public Guid CreatedById { get; set; }

        /// <summary>
        /// Document Status
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// Last time this document was updated. Can be used for cache control
        /// </summary>
        public DateTime UpdateDateUtc { get; set; }
    }
}
