using Melsano.CrossPki;
using Melsano.CrossPki.Abstractions;
using Melsano.Pki;
using Melsano.WebPkiApp.Models;
using Melsano.WebPkiApp.ViewModels;

namespace Mobile.Tests;

// The certificates pages' view models over the phone's store (CrossCertificateStore.Current, which the
// Android host hands in; here a test store does). A store with certificates can't be filled off-device:
// PKCertificate.Decode stops at the PKI SDK licence.
[Collection("Mobile certificate store")]
public class MobileCertificatesTests
{
	internal class TestStore : ICrossCertificateStore
	{
		public List<PKCertificateWithKey> Certificates = new();
		public List<byte[]> Removed = new();
		public List<PKCertificateWithKey> GetCertificatesWithKey() => Certificates;
		public void RemoveCertificate(byte[] certificateThumbprint) => Removed.Add(certificateThumbprint);
		public List<PKCertificate> ImportPkcs12(byte[] pkcs12Content, string password) => throw new NotSupportedException();
		public void ImportCertificate(PKCertificate certificate, string keyId) => throw new NotSupportedException();
	}

	[Fact]
	public void CertificatesAreListedAndRemovedThroughTheStore()
	{
		var store = new TestStore();
		CrossCertificateStore.Current = store;

		var list = new CertificatesViewModel();
		list.LoadCertificatesCommand.Execute(null);
		Assert.Empty(list.Certificates);
		Assert.True(list.IsEmpty.Value);
		Assert.False(list.IsBusy);

		var item = new CertificateItem { Thumbprint = new byte[] { 1, 2, 3 }, SubjectDisplayName = "Alice" };
		new CertificateDetailsViewModel(item).RemoveCertificate();
		Assert.Equal(item.Thumbprint, Assert.Single(store.Removed));
	}
}
