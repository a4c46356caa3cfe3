using Melsano.Signer.Api.QRCode;
using Melsano.WebPkiApp.Base;
using Melsano.WebPkiApp.CustomViews;
using Melsano.WebPkiApp.Views;
using Xamarin.Forms;

namespace Mobile.Tests;

// The signer page (the in-app browser on the signing portal): a link opens with the cookies it carries, a
// signer QR code of the POST report type becomes the favourite signer, and the page opened from the menu
// goes to the favourite.
[Collection("Mobile databases")]
public class MobileSignerPageTests
{
	class PostReportCode : QRCodeData
	{
		public override QRCodeTypes Type => QRCodeTypes.POSTReport;
	}

	static SignerWebView webViewOf(SignerPage page) => page.FindByName<SignerWebView>("WebView");

	[Fact]
	public void SignerPageOpensLinksWithCookiesAndKeepsTheFavourite()
	{
		MobileAppTests.Start();

		var web = webViewOf(new SignerPage("https://signer.example/document/1/sign", "session=abc; path=/"));
		Assert.Equal("https://signer.example/document/1/sign", web.CurrentUrl);
		Assert.True(web.HasCookiesToLoad);
		Assert.Equal("session", Assert.Single(web.CookiesToLoad.cookies).Name);

		webViewOf(new SignerPage(new PostReportCode { Uri = new Uri("https://signer.example/report") }));
		Assert.Equal("https://signer.example/report", Settings.FavoriteSignerUrl);
		Assert.Equal("https://signer.example/report", webViewOf(new SignerPage()).CurrentUrl);
	}
}
