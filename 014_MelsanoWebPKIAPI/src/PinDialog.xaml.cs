/*
 * Shows a modal PIN prompt for a token, with a status line chosen from the lock and retry flags,
 * and returns the typed PIN through the PIN property. Callers should build it and then call
 * ShowDialogThrowingExceptions rather than ShowDialog. The constructor hooks the dispatcher's
 * unhandled-exception event, and the handler records any exception and closes the window. The
 * wrapper then rethrows it once the modal loop ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API {
    public partial class PinDialog: Window {

        private Exception exception;

        public PinDialog(string label, bool countLow, bool finalTry, bool pinLocked) {
            this.Label = label;
            this.CountLow = countLow;
            this.FinalTry = finalTry;
            this.PinLocked = pinLocked;

            InitializeComponent();

            // The dispatcher belongs to the thread, not the window, so the handler is removed on
            // Closed; otherwise it would go on catching exceptions raised for other windows on
            // that thread.
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            this.Closed += (s, args) => this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
        }

        public string PIN { get; private set; }

        public string Label { get; private set; }
        public bool CountLow { get; private set; }

        public bool FinalTry { get; private set; }

        public bool PinLocked { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Util.ActivateWindow(this);
            this.LToken.Content = string.Format("Autenticação do token {0}", this.Label);

            // Only one message is shown, most severe first: a locked PIN outranks the final try,
            // which outranks a low count.
            if (this.PinLocked)
                StatusLabel.Content = Melsano.WebPKI.API.Language.GetString(Messages.PinLocked);
            else if (this.FinalTry)
                StatusLabel.Content = Melsano.WebPKI.API.Language.GetString(Messages.FinalTry);
            else if (this.CountLow)
                StatusLabel.Content = Melsano.WebPKI.API.Language.GetString(Messages.CountLow);
            else
                StatusLabel.Content = string.Empty;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.PIN = this.PinPasswordBox.Password;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            // Cancel leaves PIN null, which is distinct from an empty string that was typed and
            // confirmed with OK.
            this.PIN = null;
            this.Close();
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            // Marking it handled keeps the exception from ending the application;
            // ShowDialogThrowingExceptions raises it again, wrapped, after ShowDialog returns.
            this.exception = e.Exception;
            e.Handled = true;
            this.Close();
        }

        public bool? ShowDialogThrowingExceptions() {
            bool? result = this.ShowDialog();
            if (this.exception != null)
                throw new WebPkiException(
                    "Erro ao exibir janela para captura de senha", this.exception,
                    Melsano.WebPki.CommonApi.ErrorCodes.CommonApiInternalError
                );
            return result;
        }
    }
}
