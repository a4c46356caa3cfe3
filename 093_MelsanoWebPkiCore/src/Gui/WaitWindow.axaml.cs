/*
 * Wait dialog that runs a supplied action against itself. Once the window opens, a half-second
 * dispatcher timer fires, stops itself and calls the action on the UI thread, which leaves the
 * window time to render first.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Melsano.WebPkiCore.Gui;
using System;

namespace Melsano.WebPkiCore.Gui
{
    public class WaitWindow : BaseWindow
    {
        public WaitViewModel ViewModel { get { return DataContext as WaitViewModel; } }

        private DispatcherTimer timer;

        private readonly Action<WaitWindow> action;

        public WaitWindow()
        {
            InitializeComponent();
        }

        public WaitWindow(Action<WaitWindow> action)
        {
            DataContext = new WaitViewModel();
            this.action = action;
            Opened += windowOpened;
            InitializeComponent();
        }

        protected override void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            base.InitializeComponent();
        }

        private void windowOpened(object sender, EventArgs e)
        {
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500),
              DispatcherPriority.Normal, invokeAction);
           
            timer.Start();
        }

        private void invokeAction(object sender, EventArgs e)
        {
            // Stopping first makes the action run only once instead of on every 500 ms tick.
            timer.Stop();
            action(this);
        }
    }
}
