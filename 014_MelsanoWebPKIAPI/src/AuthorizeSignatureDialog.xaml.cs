/*
 * Asks the user to approve one signature, showing the website and the signing certificate's
 * subject. allowDontAskAgain enables or disables the don't-ask-again checkbox, and StagingLabel is
 * shown when persistent authorization is unavailable. Callers call ShowDialogThrowingExceptions,
 * which returns true for Allow and false for Cancel, then read DontAskAgain. Exceptions on the
 * dialog's dispatcher while it is open are captured, close the window, and are rethrown wrapped in
 * a WebPkiException.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API {
   public partial class AuthorizeSignatureDialog : Window {
      public AuthorizeSignatureDialog(string websiteUrl, string certificateSubject, bool allowDontAskAgain) {
         InitializeComponent();
         this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
         this.Closed += (s, e) => this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
         WebsiteLabel.Content = websiteUrl;
         CertificateLabel.Content = certificateSubject;

         this.DontAskAgainEnabled = allowDontAskAgain;

         if (allowDontAskAgain) {
            if (BuildConfig.Channel != "release") {
               StagingLabel.Content = "WARNING: THIS IS A " + BuildConfig.Channel.ToUpper() + " VERSION - PERSISTENT AUTHORIZATION NOT ALLOWED";
               StagingLabel.Visibility = Visibility.Visible;
            }
         } else {
            StagingLabel.Visibility = Visibility.Visible;
         }
      }

      public bool DontAskAgainEnabled {
         get {
            return this.DontAskAgainCheckbox.IsEnabled;
         }
         set {
            this.DontAskAgainCheckbox.IsEnabled = value;
         }
      }

      public bool DontAskAgain {
         get {
            // Disabled means the caller ruled out persistence, so a checked box is ignored.
            if (!DontAskAgainEnabled) return false;
            return DontAskAgainCheckbox.IsChecked.Value;
         }
      }

      private Exception mException = null;

      private void Window_Loaded(object sender, RoutedEventArgs e) {
         Util.ActivateWindow(this);
      }

      private void AllowButton_Click(object sender, RoutedEventArgs e) {
         this.DialogResult = true;
         this.Close();
      }

      private void CancelButton_Click(object sender, RoutedEventArgs e) {
         this.DialogResult = false;
         this.Close();
      }

      void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
         mException = e.Exception;
         e.Handled = true;
         this.Close();
      }

      /// <summary>
      /// ShowDialog blocks until the window closes; a stored exception takes precedence over the
      /// result, so a crash is never reported as a Cancel.
      /// </summary>
      public bool? ShowDialogThrowingExceptions() {
         bool? result = this.ShowDialog();

         if (mException != null) {
            throw new WebPkiException(Strings.UnexpectedErrors, mException, ErrorCodes.UnexpectedError);
         }

         return result;
      }
   }
}
