/*
 * Single flag that marks a user as an external validator.
 */
namespace Melsano.AmpliaReg.Api.Users
{
    public class ExternalValidatorData
    {
        public bool IsExternalValidator { get; set; }
    }
}
