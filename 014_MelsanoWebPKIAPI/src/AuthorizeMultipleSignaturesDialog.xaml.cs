/*
 * Asks the user to approve a batch of signatures, showing the website, the signing certificate's
 * subject and the number of signatures. allowDontAskAgain enables or disables the don't-ask-again
 * checkbox, and StagingLabel warns when persistent authorization is unavailable.
 * ShowDialogThrowingExceptions returns true for Allow and false for Cancel, and callers then read
 * DontAskAgain. Dispatcher exceptions raised while the window is open are captured, close the
 * dialog and are rethrown as a WebPkiException.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API {
   public partial class AuthorizeMultipleSignaturesDialog : Window {
      public AuthorizeMultipleSignaturesDialog(string websiteUrl, string certificateSubject, int signatureCount, bool allowDontAskAgain) {
         InitializeComponent();
         this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
         this.Closed += (s, e) => this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
         WebsiteLabel.Content = websiteUrl;
         CertificateLabel.Content = certificateSubject;
         SignatureCountLabel.Content = signatureCount.ToString();

         this.DontAskAgainEnabled = allowDontAskAgain;

         if (allowDontAskAgain) {
            // With Channel returning "release" this warning is skipped; any other channel turns
            // the label into a notice that persistent authorization is not allowed.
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
            // A disabled checkbox reports false even if it is checked, so persistence cannot be
            // requested when the caller disallowed it.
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

      public bool? ShowDialogThrowingExceptions() {
         bool? result = this.ShowDialog();

         if (mException != null) {
            throw new WebPkiException(Strings.UnexpectedErrors, mException, ErrorCodes.UnexpectedError);
         }

         return result;
      }
   }
}
