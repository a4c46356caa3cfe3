/*
 * Response wrapping a single FileModel for a generated zip file.
 */
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class GenerateZipFileResponse {
        public FileModel File { get; set; }
    }
}
