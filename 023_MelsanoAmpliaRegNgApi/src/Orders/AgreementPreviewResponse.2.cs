/*
 * Response holding a single Url string for an agreement preview.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class AgreementPreviewResponse {
        public string Url { get; set; }
    }
}
