/*
 * Success comes from the base Failure. Csr and BadKeySizeInfo are separate optional payloads, and
 * the latter holds expected and actual key sizes as ints.
 */
using Melsano.AmpliaRegNg.Api.Orders;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Api
{
    public class UploadCsrResponse : FailableResponse<UploadCsrFailures>
    {
        public CsrModel Csr { get; set; }

        public BadKeySizeInfo BadKeySizeInfo { get; set; }
    }

    public class BadKeySizeInfo
    {
        public int ExpectedSize { get; set; }
        public int ActualSize { get; set; }
    }
}
