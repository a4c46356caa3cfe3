/*
 * Prompts for an existing password. The constructor fills a PasswordViewModel with the title,
 * placeholder and optional warning, and the password box gets focus once the window opens. OK
 * copies the entry into Password and sets the Ok result, while Cancel just closes and leaves
 * Password null.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Melsano.WebPkiCore.Gui;

namespace Melsano.WebPkiCore.Gui
{
    public class PasswordWindow : BaseWindow
    {
        public string Password { get; private set; }

        private PasswordViewModel viewModel { get { return DataContext as PasswordViewModel; } }
         
        public PasswordWindow()
        {
            InitializeComponent();
        }

        public PasswordWindow(string title, string placeholder, string warningMessage = null)
        {
            // The view model is filled before the view loads so the bindings see the texts.
            DataContext = new PasswordViewModel();
            viewModel.Title = title;
            viewModel.Placeholder = placeholder;
            viewModel.WarningMessage = warningMessage;
            
            InitializeComponent();
        }

        protected override void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            base.InitializeComponent();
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
