/*
 * Response with one Completed flag, which is false when left unset.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CheckValidationStepCompletionResponse {
        public bool Completed { get; set; }
    }
}
