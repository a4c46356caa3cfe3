/*
 * Input for starting order validation: a biometric sample, plus flags for reusing a dossier or an
 * approved order.
 */
using Melsano.AmpliaRegNg.Api.Bio;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderStartValidationRequest
    {
        public BioAuthRequest BioAuth { get; set; }
        public bool ReuseDossier { get; set; }
        public bool ReuseApprovedOrder { get; set; }
    }
}
