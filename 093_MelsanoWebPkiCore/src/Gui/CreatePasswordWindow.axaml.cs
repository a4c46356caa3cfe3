/*
 * Dialog that collects a new password. It builds a CreatePasswordViewModel from the title, minimum
 * length and policies and shows only the rule rows that apply. OK copies the password out and sets
 * the Ok result; Cancel closes without doing either.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Gui;

namespace Melsano.WebPkiCore.Gui
{
    public class CreatePasswordWindow : BaseWindow
    {
        public string Password { get; private set; }

        private CreatePasswordViewModel viewModel { get { return DataContext as CreatePasswordViewModel; } }

        private readonly int passwordMinLength;

        private readonly PasswordPolicies policies;

        public CreatePasswordWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext and both fields must be set before InitializeComponent, which reads them to
        /// show rule rows and reset the view model.
        /// </summary>
        public CreatePasswordWindow(string title, int passwordMinLength, PasswordPolicies policies)
        {
            DataContext = new CreatePasswordViewModel(title, passwordMinLength, policies);
            this.passwordMinLength = passwordMinLength;
            this.policies = policies;
            InitializeComponent();
        }

        /// <summary>
        /// Resets the indicators and both entries to empty, then runs the status check so the OK
        /// button matches the empty entries.
        /// </summary>
        protected override void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            base.InitializeComponent();

            this.FindControl<StackPanel>("SPPasswordMinLength").IsVisible = passwordMinLength > 0;
            this.FindControl<StackPanel>("SPLettersAndNumbers").IsVisible = policies.HasFlag(PasswordPolicies.LettersAndNumbers);
            this.FindControl<StackPanel>("SPUpperAndLowerCase").IsVisible = policies.HasFlag(PasswordPolicies.UpperAndLowerCase);
            this.FindControl<StackPanel>("SPSpecialCharacters").IsVisible = policies.HasFlag(PasswordPolicies.SpecialCharacters);

            viewModel.HasLettersAndNumbers = false;
            viewModel.HasMinLength = false;
            viewModel.HasSpecialCharacters = false;
            viewModel.HasUpperAndLowerCase = false;
            viewModel.Password = string.Empty;
            viewModel.RepeatPassword = string.Empty;
            viewModel.UpdatePasswordStatus();
        }

        protected override void OnOpened(System.EventArgs e)
        {
            base.OnOpened(e);
            this.FindControl<TextBox>("TBxPassword").Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Result = DialogResults.Ok;
            Password = viewModel.Password;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
