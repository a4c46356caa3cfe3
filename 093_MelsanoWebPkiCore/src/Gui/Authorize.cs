/*
 * A dialog that asks the user to allow signing for a domain with a certificate of a given subject
 * name. The parameterized constructor sets an AuthorizeViewModel as DataContext before the XAML
 * loads, so the bindings see its values. Each button closes the window. Authorize sets Result to
 * Ok first, and Cancel leaves Result unchanged. The caller then reads Result and DontAskAgain.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;

namespace Melsano.WebPkiCore.Gui
{
    public class AuthorizeViewModel : BaseGuiViewModel
    {

        public bool DontAskAgain
        {
            get { return dontAskAgain; }
            // Notifies only when the value actually changes, which keeps the checkbox binding in
            // sync.
            set { RaiseAndSetIfChanged(ref dontAskAgain, value); }
        }
        bool dontAskAgain;

        public bool IsDontAskAgainEnabled { get; set; }

        public bool IsMultiSignature
        {
            get { return this.SignaturesCount > 1; }
        }

        public string SubjectName { get; set; }

        public string Domain { get; set; }

        public int SignaturesCount { get; set; }

        public int WindowHeight
        {
            // Example: three signatures outside production gives 285 + 20 = 305; one signature in
            // production gives 265.
            get { return (IsMultiSignature ? 285 : 265) + (IsProductionEnvironment ? 0 : 20); }
        }

        public bool IsProductionEnvironment { get; set; }
    }

    public class AuthorizeWindow : BaseWindow
    {
        private AuthorizeViewModel viewModel
        {
            get
            {
                // Null when the window was built with the parameterless constructor, so
                // DontAskAgain needs the parameterized one.
                return this.DataContext as AuthorizeViewModel;
            }
        }

        public bool DontAskAgain
        {
            get
            {
                return this.viewModel.DontAskAgain;
            }
        }

        public AuthorizeWindow()
        {
            InitializeComponent();
        }

        public AuthorizeWindow(string domain, string subjectName, bool isHomolog, int signaturesCount)
        {
            // A homologation context disables the option and counts as non-production. Production
            // also requires the build channel to be "stable", compared case-insensitively through
            // ToLower.
            this.DataContext = new AuthorizeViewModel
            {
                DontAskAgain = false,
                Domain = domain,
                SubjectName = subjectName,
                IsDontAskAgainEnabled = !isHomolog,
                SignaturesCount = signaturesCount,
                IsProductionEnvironment = BuildConfig.Channel.ToLower() == "stable" && !isHomolog
            };
            InitializeComponent();
        }


        protected override void InitializeComponent()
        {
          
            AvaloniaXamlLoader.Load(this);
            base.InitializeComponent();
        }

        private void Authorize_Click(object sender, RoutedEventArgs e)
        {
            this.Result = DialogResults.Ok;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Result keeps whatever value it already had.
            this.Close();
        }
    }
}
