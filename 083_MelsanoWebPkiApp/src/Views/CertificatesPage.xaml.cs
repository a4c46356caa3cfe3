/*
 * Lists certificates: each time the page appears it reloads them through the view model's command,
 * and picking one opens a details page for it before clearing the selection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melsano.WebPkiApp.ViewModels;
using Melsano.Xam.XLogger;
using Melsano.WebPkiApp.Models;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CertificatesPage : ContentPage
    {
        /// <summary>
        /// Re-reads BindingContext on each use and is null when the context is not a
        /// CertificatesViewModel.
        /// </summary>
        CertificatesViewModel viewModel => BindingContext as CertificatesViewModel;
        public CertificatesPage()
        {
            InitializeComponent();
        }

        void CertificateItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var certItem = e.SelectedItem as CertificateItem;
            // Resetting SelectedItem below raises this handler again with a null item, which this
            // check ignores.
            if (certItem != null)
            {
                Navigation.PushAsync(new CertificateDetailsPage(new CertificateDetailsViewModel(certItem)));
            }

            //Deselect Item
            CertificatesListView.SelectedItem = null;
        }

        /// <summary>
        /// This also runs when returning from the details page, so the list reloads then too.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Logger.Debug("Enter Certificates page");

            // Load the certificates list
            viewModel.LoadCertificatesCommand.Execute(null);
        }
    }
}
