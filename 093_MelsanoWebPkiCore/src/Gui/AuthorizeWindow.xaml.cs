using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Melsano.WebPkiCore.Gui;

public partial class AuthorizeWindow : Window
{
    public AuthorizeWindow(string domain, string certificateName, bool isHomolog, int signaturesCount)
    {
        DataContext = new AuthorizeModel(domain, certificateName, isHomolog, signaturesCount);

#if DEBUG
        this.AttachDevTools();
#endif
    }

    public AuthorizeWindow()
    {
        this.InitializeComponent();
    }
}
