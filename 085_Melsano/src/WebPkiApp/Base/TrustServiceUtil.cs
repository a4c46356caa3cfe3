using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.Base
{
	/// <summary>
	/// Utility for defining if is a Trust Service signer, and related URL rules.
	/// </summary>
	public static class TrustServiceUtil
	{
		/// <summary>
		/// Check if URI has oauth cookie on it.
		/// </summary>
		/// <param name="uri">URI to check.</param>
		/// <returns>True if URI is an oauth cookie URI.</returns>
		public static bool IsSignerSetOAuthCookieUri(Uri uri) 
			=> uri.AbsolutePath.Contains("tsp-callback") && WebViewUtil.GetQueryParameters(uri, true).ContainsKey("state");

		/// <summary>
		/// Case-insensitive path match; the host is not checked.
		/// </summary>
		public static bool IsTrustServiceAuthorizeUri(Uri uri) 
			=> uri.AbsolutePath.ToLower().Contains("oauth/authorize");

		/// <summary>
		/// Launch PSS app if configured for a PSS signer.
		/// </summary>
		/// <param name="uri">URI to configure PSS launch.</param>
		/// <returns>True if launched.</returns>
		public static async Task<bool> LaunchIfPss(Uri uri)
		{
			// Matches only this host, a path containing qrcode-safeweb, and both token and doc
			// parameters; any other URI returns false without launching.
			if (uri.Host == "app-psc.safewebpss.com.br" && uri.AbsolutePath.ToLower().Contains("qrcode-safeweb") &&
				WebViewUtil.TryGetQueryParameters(uri, out var parameters, true) && parameters.ContainsKey("token") && parameters.ContainsKey("doc"))
			{
				var taskSource = new TaskCompletionSource<bool>();
				// Launching has to start from the UI thread; the TaskCompletionSource lets the
				// caller await the result from any thread.
				MainThread.BeginInvokeOnMainThread(async () => 
				{
					// If TryOpenAsync throws, the result is never set and the caller waits
					// forever.
					var result = await Launcher.TryOpenAsync(uri.AbsoluteUri).ConfigureAwait(false);
					taskSource.SetResult(result);
				});
				return await taskSource.Task.ConfigureAwait(false);
			}
			return false;
		}
	}
}
