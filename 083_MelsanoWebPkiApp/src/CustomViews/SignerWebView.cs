using System;
using Melsano.WebPkiApp.Base.Views;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.CustomViews
{
	/// <summary>
	/// The signer page's web view (085's BaseSignerWebView; the host's renderer asks it about every
	/// link the page opens): links meant for the app itself open in the app instead of the page.
	/// </summary>
	public class SignerWebView : BaseSignerWebView
	{
		public override bool ShouldOverrideUriLoad(Uri uri)
		{
			return Application.Current is App app && app.OpenDeepLinkOverride(uri);
		}
	}
}
