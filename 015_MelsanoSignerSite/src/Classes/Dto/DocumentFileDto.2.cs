namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Download on-demand document by his Bucket/Folder.
    /// </summary>
    public class DocumentFileDto(Api.FileUploadModel file, BlobStorageFolders folder = BlobStorageFolders.Uploads)
    {
        /// <summary>
        /// Folder defaults to Uploads when the caller passes none.
        /// </summary>
        public Api.FileUploadModel File { get; set; } = file;

        /// <summary>
        /// Document folder when saving on container
        /// </summary>
        public BlobStorageFolders Folder { get; set; } = folder;

        /// <summary>
        /// If its a sliced document, start page
        /// </summary>
        public int? StartPage { get; set; }

        /// <summary>
        /// If its a sliced document, number ou pages should include
        /// </summary>
        public int? NumberPages { get; set; }
    }
}
