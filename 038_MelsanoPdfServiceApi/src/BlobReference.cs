/*
 * Points to a stored file by a folder and a name inside it.
 */
namespace Melsano.PdfService.Api
{
    public class BlobReference
    {
        public string Folder { get; set; }
        public string Name { get; set; }
    }
}
