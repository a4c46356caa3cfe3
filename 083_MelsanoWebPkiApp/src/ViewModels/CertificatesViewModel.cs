/*
 * Lists the certificates for which the store holds a private key. LoadCertificatesCommand refills
 * the bound collection synchronously on the calling thread. IsBusy brackets the work, and IsEmpty
 * is set afterwards so the page can show its empty state.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Melsano.CrossPki;
using Melsano.WebPkiApp.Models;
using Melsano.Xam.Common;
using Melsano.Xam.XLogger;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.ViewModels
{
    /// <summary>
    /// The phone's certificates with a key, as the certificates page lists them.
    /// </summary>
    public class CertificatesViewModel : BaseViewModel
    {
        public ObservableCollection<CertificateItem> Certificates { get; } = new ObservableCollection<CertificateItem>();

        /// <summary>
        /// Starts false, so the empty state stays hidden until the first load finishes.
        /// </summary>
        public Observable<bool> IsEmpty { get; } = new Observable<bool>(false);

        public ICommand LoadCertificatesCommand { get; }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public CertificatesViewModel()
        {
            LoadCertificatesCommand = new Command(LoadCertificates);
        }

        /// <summary>
        /// Failures are logged and swallowed, never thrown to the page.
        /// </summary>
        void LoadCertificates()
        {
            IsBusy = true;
            try
            {
                // Cleared and refilled in place, so the list view sees the change.
                Certificates.Clear();
                foreach (var certificate in CrossCertificateStore.Current.GetCertificatesWithKey())
                {
                    // An item whose conversion throws ends the loop; the items added before it
                    // stay in the list.
                    Certificates.Add(certificate.Certificate.ToViewModel());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error loading certificates");
            }
            finally
            {
                // Set in finally, so a failed load still reports empty when nothing was added.
                IsEmpty.Value = Certificates.Count == 0;
                IsBusy = false;
            }
        }
    }
}
