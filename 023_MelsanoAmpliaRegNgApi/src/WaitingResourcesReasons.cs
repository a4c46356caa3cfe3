/*
 * Waiting reasons valued 0 to 2; Videoconference is 0 and so the default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum WaitingResourcesReasons
    {
        Videoconference,
        PSBio,
        DocumentValidation
    }
}
