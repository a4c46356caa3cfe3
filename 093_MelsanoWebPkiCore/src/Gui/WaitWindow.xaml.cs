/*
 * Window whose layout is loaded by InitializeComponent on construction.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Melsano.WebPkiCore.Gui;

public partial class WaitWindow : Window
{
    public WaitWindow()
    {
        InitializeComponent();
    }
}
