/*
 * Shows the computers connected to the app and lets the user disconnect one of them or all of
 * them. While the page is visible, it runs the view model's work and listens for the App's stop
 * and restart messages. Leaving the page stops that work and removes the subscriptions. A code
 * passed to the constructor is used once, to connect a computer before the work starts.
 */
using Melsano.WebPkiApp.Base.Models;
using Melsano.WebPkiApp.Base.Services;
using Melsano.WebPkiApp.Resx;
using Melsano.WebPkiApp.ViewModels;
using Melsano.Xam.XLogger;
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComputersPage : ContentPage
    {
        /// <summary>
        /// These are message names that the App sends to pause and resume the view model's work
        /// while this page is subscribed.
        /// </summary>
        public static string StopMessage { get; } = "stopCommandTasks";
        public static string RestartMessage { get; } = "restartCommandTasks";
        /// <summary>
        /// This is true from OnAppearing until OnDisappearing.
        /// </summary>
        public static bool IsComputersPageVisible { get; private set; }
        private string scannedCode;
        private ComputersViewModel viewModel;

        public ComputersPage() : this(null) { }
        public ComputersPage(string scannedCode)
        {
            InitializeComponent();
            BindingContext = this.viewModel = new ComputersViewModel() { AnimationView = AnimationView };
            // A null code means no computer is connected when the page appears.
            this.scannedCode = scannedCode;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Logger.Debug("Enter Computers page");
            IsComputersPageVisible = true;
            // The connection is awaited before Start. The code is then cleared, so returning to
            // the page does not connect again.
            if (scannedCode != null) {
                await viewModel.ConnectComputer(scannedCode);
                scannedCode = null;
            }
            viewModel.Start();
            // Subscriptions are made on each appearance and removed on disappearing, so they do
            // not pile up.
            MessagingCenter.Subscribe<App>(this, StopMessage, _ => { viewModel.Stop(); });
            MessagingCenter.Subscribe<App>(this, RestartMessage, _ => { viewModel.Start(); });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsComputersPageVisible = false;
            viewModel.Stop();
            MessagingCenter.Unsubscribe<App>(this, StopMessage);
            MessagingCenter.Unsubscribe<App>(this, RestartMessage);
            Logger.Debug("Leave Computers page");
        }
        async void ComputersListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Logger.Debug("Tap computer");
            // The type check skips the null selection raised when the selection is cleared below.
            if (e.SelectedItem is ComputerItem item && await DisplayAlert(DialogResources.Disconnect, string.Format(DialogResources.DisconnectFromComputer, item.Browser.ToString(), item.OperatingSystem), DialogResources.Yes, DialogResources.No)) {
                await viewModel.RemoveConnectedComputer(item.Id);
                viewModel.LoadComputersCommand.Execute(null);
            }            
            // Clearing the selection lets the same row be tapped again.
            this.ComputersListView.SelectedItem = null;
        }
        async void DisconnectAll_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("Tap disconnect all computers");
            if(await DisplayAlert(DialogResources.Disconnect, DialogResources.DisconnectFromAll, DialogResources.Yes, DialogResources.No)) {
                await viewModel.RemoveAllConnectedComputers();
                viewModel.LoadComputersCommand.Execute(null);
            }
        }
        void ConnectSeeHow_Clicked(object sender, EventArgs e)
        {
            Browser.OpenAsync(new Uri(WebPkiAppConfig.ComputerConnectTutorial));
        }
    }
}
