/*
 * Asks the user whether a website, shown by its URL, may access certificates, with allow once,
 * always allow and deny buttons. Callers use ShowDialogThrowingExceptions, then read DontAskAgain,
 * which is true only after the always-allow button. Exceptions on the dialog's dispatcher while it
 * is open are stored and close the window, and are rethrown wrapped in a WebPkiException once
 * ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API {
   public partial class AuthorizeCertificateAccessDialog : Window {
      public AuthorizeCertificateAccessDialog(string websiteUrl) {
         InitializeComponent();
         this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
         // Unsubscribing on close stops the thread's dispatcher from routing later exceptions into
         // this finished dialog.
         this.Closed += (s, e) => this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
         WebsiteLabel.Text = websiteUrl;
      }

      private bool mDontAskAgain = false;

      public bool DontAskAgain {
         get {
            return mDontAskAgain;
         }
      }

      private Exception mException = null;

      private void Window_Loaded(object sender, RoutedEventArgs e) {
         Util.ActivateWindow(this);
      }

      private void AllowButton_Click(object sender, RoutedEventArgs e) {
         mDontAskAgain = false;
         this.DialogResult = true;
         this.Close();
      }

      private void AlwaysAllowButton_Click(object sender, RoutedEventArgs e) {
         mDontAskAgain = true;
         this.DialogResult = true;
         this.Close();
      }

      private void DenyButton_Click(object sender, RoutedEventArgs e) {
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
