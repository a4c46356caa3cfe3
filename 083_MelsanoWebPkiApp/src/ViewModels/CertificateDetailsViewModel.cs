/*
 * Wraps one certificate item for a details view, building its title from the subject display name
 * and removing it from the cross-platform store by thumbprint.
 */
using Melsano.CrossPki;
using Melsano.WebPkiApp.Models;
using Melsano.WebPkiApp.Resx;
using Melsano.Xam.XLogger;

namespace Melsano.WebPkiApp.ViewModels
{
    public class CertificateDetailsViewModel : BaseViewModel
    {
        public CertificateItem Certificate { get; }

        public string Title => $"{AppResources.Details} {Certificate.SubjectDisplayName}";
        public CertificateDetailsViewModel(CertificateItem certificate)
        {
            Certificate = certificate;            
        }

        public void RemoveCertificate()
        {
            Logger.Debug("Removing certificate");
            // Only the store entry is removed; the held Certificate object stays unchanged.
            CrossCertificateStore.Current.RemoveCertificate(Certificate.Thumbprint);
        }

    }
}
