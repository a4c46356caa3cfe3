/*
 * Selfie validation result: an Available flag, plus Probability and Similarity, which stay null
 * when unset.
 */
namespace Melsano.Signer.Api.Signature {
    public class DatavalidSelfieValidationResponse {
        public bool Available { get; set; }
        public Probability? Probability { get; set; }
        public float? Similarity { get; set; }
    }
}
