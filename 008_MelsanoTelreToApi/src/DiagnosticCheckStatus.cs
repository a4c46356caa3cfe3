/*
 * Check progress with implicit values, so NotStarted is 0 and also the default.
 */
namespace Melsano.TelreTo.Api
{
    public enum DiagnosticCheckStatus
    {
        NotStarted,
        Running,
        Completed
    }
}
