/*
 * Shows one certificate's details and lets the user remove it after two confirmation prompts. The
 * constructor's view model backs both the XAML bindings and the remove handler, which removes the
 * certificate and then returns to the previous page.
 */
using Melsano.Pki;
using Melsano.WebPkiApp.Resx;
using Melsano.WebPkiApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\CertificateDetailsPage.xaml")]
    public partial class CertificateDetailsPage : ContentPage
    {
        CertificateDetailsViewModel viewModel;

        public CertificateDetailsPage(CertificateDetailsViewModel viewModel)
        {
            InitializeComponent();

            // The field keeps the same instance the XAML binds to, so the remove handler acts on
            // the displayed certificate.
            BindingContext = this.viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Melsano.Xam.XLogger.Logger.Debug("Enter Cert details page");
        }

        async void RemoveCertificate_Clicked(object sender, System.EventArgs e)
        {
            Melsano.Xam.XLogger.Logger.Debug("Tap remove certificate");

            var res = await DisplayAlert(DialogResources.RemoveQuestion, string.Format(DialogResources.RemoveCertificateQuestion, viewModel.Certificate.SubjectDisplayName), DialogResources.Remove, DialogResources.Cancel);
            if (res)
            {
                // The second prompt appears only after the first is accepted, and reusing res
                // means cancelling either prompt skips removal.
                res = await DisplayAlert(DialogResources.Warning, DialogResources.OnceCertRemoved, DialogResources.YesRemove, DialogResources.Cancel);
            }

            if (res)
            {
                viewModel.RemoveCertificate();
                await Navigation.PopAsync();
            }
        }
    }
}
