using System;
using System.Collections.Specialized;
using System.Web;

namespace Melsano.WebPkiApp.QRCode
{
	/// <summary>
	/// The links that open the app (App.OpenDeepLinkOverride; the signer web view hands its links
	/// here too). The action is the link's host for the app's own scheme, or the first path segment
	/// of an https app link; its values come from the query:
	/// issue-certificate?endpoint=&amp;secret=[&amp;returnUri=], signer?url=[&amp;cookies=], and the
	/// older Web PKI integration's links, which name the calling app in appName.
	/// </summary>
	public static class ExternalIntegration
	{
		public class IssueCertificateParameters
		{
			public Uri Endpoint { get; set; }
			public string Secret { get; set; }
			public Uri ReturnUri { get; set; }
		}

		public static bool IsIssueCertificateDeepLink(Uri uri, out IssueCertificateParameters parameters)
		{
			parameters = null;
			if (!isAction(uri, "issue-certificate", out var query)
				|| !Uri.TryCreate(query["endpoint"], UriKind.Absolute, out var endpoint)
				|| string.IsNullOrEmpty(query["secret"]))
				return false;
			Uri.TryCreate(query["returnUri"], UriKind.Absolute, out var returnUri);
			parameters = new IssueCertificateParameters { Endpoint = endpoint, Secret = query["secret"], ReturnUri = returnUri };
			return true;
		}

		/// <summary>
		/// The signer page's address (http or https only) and the cookies it is opened with.
		/// </summary>
		public static bool IsSignerDeepLink(Uri uri, out string url, out string rawCookies)
		{
			url = rawCookies = null;
			if (!isAction(uri, "signer", out var query)
				|| !Uri.TryCreate(query["url"], UriKind.Absolute, out var signerUri)
				|| (signerUri.Scheme != Uri.UriSchemeHttps && signerUri.Scheme != Uri.UriSchemeHttp))
				return false;
			url = signerUri.AbsoluteUri;
			rawCookies = query["cookies"];
			return true;
		}

		public static bool IsLegacyWebPkiIntegration(Uri uri, out string appName)
		{
			appName = uri.IsAbsoluteUri ? HttpUtility.ParseQueryString(uri.Query)["appName"] : null;
			return !string.IsNullOrEmpty(appName);
		}

		static bool isAction(Uri uri, string action, out NameValueCollection query)
		{
			query = null;
			if (uri == null || !uri.IsAbsoluteUri)
				return false;
			var isWeb = uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp;
			var name = isWeb ? uri.AbsolutePath.Trim('/').Split('/')[0] : uri.Host;
			if (!string.Equals(name, action, StringComparison.OrdinalIgnoreCase))
				return false;
			query = HttpUtility.ParseQueryString(uri.Query);
			return true;
		}
	}
}
