/*
 * Hosts a certificate-issuing view model built from an endpoint, a secret and an optional return
 * address, starts fetching its order on construction, and forwards button taps to the model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melsano.WebPkiApp.ViewModels;
using Melsano.Xam.XLogger;

namespace Melsano.WebPkiApp.Views {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IssueCertificatePage : ContentPage {

		IssueCertificateViewModel viewModel;

		public IssueCertificatePage(Uri ampliaEndpoint, string issueSecret, Uri returnUri = null) {
			InitializeComponent();
			// The same instance is the binding source and the handlers' target.
			BindingContext = viewModel = new IssueCertificateViewModel(ampliaEndpoint, issueSecret, returnUri);
			viewModel.FetchOrder();
		}

		protected override void OnDisappearing() {
			base.OnDisappearing();
			Logger.Debug("Enter Issue page");

			// Runs each time the page leaves view.
			viewModel?.UnsubscribeListeners();
		}

		void Button_Clicked(object sender, EventArgs e) {
			viewModel.NextStep();
		}

		async void ReceiveCode_Clicked(System.Object sender, System.EventArgs e) {
			await viewModel.ReceiveCode();
			// Focus moves only after ReceiveCode completes, and never on Android.
			if (Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.Android)
				CodeEntryView.Focus();
		}

		async void DidNotReceiveCode_Clicked(System.Object sender, System.EventArgs e) {
			// Same call as ReceiveCode_Clicked, without moving focus.
			await viewModel.ReceiveCode();
		}
	}
}
