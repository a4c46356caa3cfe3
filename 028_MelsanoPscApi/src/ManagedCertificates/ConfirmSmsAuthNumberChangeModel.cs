/*
 * Confirmation result whose Success and Failure are set independently, unlike FailableResponse,
 * which derives one from the other.
 */
namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ConfirmSmsAuthNumberChangeModel
    {
        public bool Success { get; set; }

        public ConfirmSmsAuthNumberChangeFailures? Failure { get; set; }
    }
}
