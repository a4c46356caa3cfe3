/*
 * Declares the handler signature taking a source object and CommandProcessEventArgs for
 * command-processing events.
 */
namespace Melsano.WebPkiApp.Base.Services
{
    public delegate void CommandProcessEventHandler(object source, CommandProcessEventArgs e);
}
