/*
 * Holds the state of a password prompt; only Password raises change notifications, so later
 * changes to the other texts go unannounced.
 */
using Avalonia;
using Melsano.WebPkiCore.Gui;

namespace Melsano.WebPkiCore.Gui
{
    public class PasswordViewModel : BaseGuiViewModel
    {
        private string password;

        public string Password
        {
            get => password;
            set => RaiseAndSetIfChanged(ref password, value, nameof(Password));
        }

        public string Title { get; set; }

        public string Placeholder { get; set; }

        public string WarningMessage { get; set; }
    }
}
