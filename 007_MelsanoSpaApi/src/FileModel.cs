/*
 * An upload description with an added Location string.
 */
namespace Melsano.Spa.Api
{
    public class FileModel : UploadModel
    {
        public string Location { get; set; }
    }
}
