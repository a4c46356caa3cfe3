using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// This DTO carries file + extra data such as options to use the file
/// </summary>
public class DocumentFileDto
{
    public FileUploadModel File { get; set; }
    public BlobStorageFolders Folder { get; set; }

    public int? StartPage { get; set; }
    public int? NumberPages { get; set; }

    /// <summary>
    /// Folder defaults to Uploads. StartPage and NumberPages stay null unless set after
    /// construction.
    /// </summary>
    public DocumentFileDto( FileUploadModel file, BlobStorageFolders folder = BlobStorageFolders.Uploads )
    {
        File = file;
        Folder = folder;
    }
}
