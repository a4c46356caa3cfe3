/*
 * Adds CnhDisponivel, a plain bool that reads false when unset.
 */
namespace Melsano.Datavalid.Api.Validation
{
    public class ValidationResponseV3 : ValidationResponse
    {
        public bool CnhDisponivel { get; set; }
    }
}
