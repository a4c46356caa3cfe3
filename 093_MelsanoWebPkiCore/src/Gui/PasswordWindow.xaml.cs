using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Melsano.WebPkiCore.Gui;

public partial class PasswordWindow : Window
{
    public PasswordWindow(string title, string placeholder, string warning)
    {
        DataContext = new PasswordModel(title, placeholder, warning);

#if DEBUG
        this.AttachDevTools();
#endif
    }

    public PasswordWindow()
    {
        this.InitializeComponent();
    }
}
