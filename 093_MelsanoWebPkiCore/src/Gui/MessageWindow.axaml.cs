/*
 * Simple message dialog. The constructor with arguments wraps the message and type in a
 * MessageViewModel used as the data context. The OK handler sets the Ok result before closing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Melsano.WebPkiCore.Gui;

namespace Melsano.WebPkiCore.Gui
{
    public class MessageWindow : BaseWindow
    {
        private MessageViewModel viewModel { get { return DataContext as MessageViewModel; } }

        public MessageWindow()
        {
            InitializeComponent();
        }

        public MessageWindow(string message, MessageDialogTypes type)
        {
            // Set before the view loads so its bindings find the text.
            DataContext = new MessageViewModel { Message = message, Type = type };
            InitializeComponent();
        }

        protected override void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            base.InitializeComponent();

        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Result = DialogResults.Ok;
            Close();
        }
    }
}
