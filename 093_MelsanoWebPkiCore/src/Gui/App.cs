/*
 * Avalonia application class that loads its XAML markup when the framework initializes the app.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Melsano.WebPkiCore.Gui;

namespace Melsano.WebPkiCore.Gui
{
    internal class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }

}
