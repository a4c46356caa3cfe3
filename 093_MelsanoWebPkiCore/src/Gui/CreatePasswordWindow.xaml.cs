using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPkiCore.Gui;

public partial class CreatePasswordWindow : Window
{
    public CreatePasswordWindow(string title, int minPasswordLength, PasswordPolicies passwordPolicies)
    {
        DataContext = new CreatePasswordModel(title, minPasswordLength, passwordPolicies);

#if DEBUG
        this.AttachDevTools();
#endif
    }

    public CreatePasswordWindow()
    {
        this.InitializeComponent();
    }
}
