/*
 * Wraps a cpf and a validation request into the body posted to the v2 and v3 routes; with the
 * client's snake_case settings it serializes as {"key":{"cpf":...},"answer":{...}}.
 */
using Melsano.Datavalid.Api.Validation;

namespace Melsano.Datavalid.Client
{
    public class BiometricServiceRequest
    {
        public PFKey Key { get; set; }
        public BaseValidationRequest Answer { get; set; }
        
        public BiometricServiceRequest(string cpf, BaseValidationRequest request)
        {
            Key = new PFKey { Cpf = cpf };
            Answer = request;
        }
        
        public class PFKey
        {
            public string Cpf { get; set; }
        }
    }
}
