/*
 * Extends FileModel with a display name and a size that may be null.
 */
using Melsano.Spa.Api;

namespace Melsano.Signer.Api.Scan
{
    public class ScanFileModel : FileModel
    {
        public string DisplayName { get; set; }
        public long? Size { get; set; }
    }
}
