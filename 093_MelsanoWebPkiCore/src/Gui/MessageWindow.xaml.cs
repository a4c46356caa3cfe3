using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Melsano.WebPkiCore.Gui;

public partial class MessageWindow : Window
{

    public MessageWindow()
    {
#if DEBUG
        this.AttachDevTools();
#endif
    }

    public MessageWindow(string message, MessageDialogTypes type)
        : this()
    {
        DataContext = new MessageDialogModel(message, type);
    }

    public MessageWindow(string title, string message, MessageDialogTypes type)
        : this()
    {
        DataContext = new MessageDialogModel(title, message, type);
    }
}
