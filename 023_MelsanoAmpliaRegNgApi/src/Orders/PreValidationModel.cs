/*
 * Pre-validation state of an order: whether a photo or document is needed, whether each was
 * captured, whether its attempts are exhausted, a nullable face-match result, and the analyses
 * still pending as WaitingResourcesReasons.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PreValidationModel
    {
        public bool PhotoRequired { get; set; }
        public bool BiometricsCaptured { get; set; }
        public bool LivenessAttemptsExhausted { get; set; }
        public bool DocumentRequired { get; set; }
        public bool DocumentCaptured { get; set; }
        public bool DocumentAttemptsExhausted { get; set; }
        public bool? DocumentFaceMatched { get; set; }

        public List<WaitingResourcesReasons> PendingAnalyses { get; set; }
    }
}
