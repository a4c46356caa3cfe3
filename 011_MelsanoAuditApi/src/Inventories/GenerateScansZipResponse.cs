/*
 * Zip generation result, carrying an optional failure reason and an optional file.
 */
using Melsano.Spa.Api;

namespace Melsano.Audit.Api.Inventories
{
    public class GenerateScansZipResponse : FailableResponse<GenerateScansZipFailures>
    {
        public FileModel? File { get; set; }
    }
}
