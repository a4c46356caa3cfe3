/*
 * Carries a single error message string and is visible only within its own assembly.
 */
namespace Melsano.WebPkiApp.Base.Clients
{
    internal class GenericErrorModel
    {
        public string Message { get; set; }
    }
}
