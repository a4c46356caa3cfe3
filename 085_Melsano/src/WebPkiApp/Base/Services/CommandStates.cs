/*
 * Tracks a command's progress; Unknown comes first, so it is 0 and the default.
 */
namespace Melsano.WebPkiApp.Base.Services
{
    public enum CommandStates
    {
        Unknown,
        Processing,
        Processed

    }
}
