using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Melsano.WebPkiApp.Base
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
	public static class Settings
	{
		private static ISettings AppSettings => CrossSettings.Current;

		/// <summary>
		/// Define if app was initialized
		/// </summary>
		public static bool Initialized
		{
			// Reading this first also ensures the install date is recorded on first start.
			get { _ = FormsVersionInstallDate; return AppSettings.GetValueOrDefault(InitializedKey, false); }
			set => AppSettings.AddOrUpdateValue(InitializedKey, value);
		}
		private const string InitializedKey = "initialized_key";

		//Git #162 - DiagnosticsMode - Padrão `false`.
		public static bool EnableDiagnostics
		{
			get => AppSettings.GetValueOrDefault(EnableDiagnosticsKey, false);
			set => AppSettings.AddOrUpdateValue(EnableDiagnosticsKey, value);
		}
		private const string EnableDiagnosticsKey = "diagnostics_key";

		public static bool HadFirebaseIdFailure
		{
			get => AppSettings.GetValueOrDefault(FirebaseIdFailureKey, false);
			set => AppSettings.AddOrUpdateValue(FirebaseIdFailureKey, value);
		}
		private const string FirebaseIdFailureKey = "firebase_id_failure_key";

		/// <summary>
		/// Cookies synced with webview.
		/// </summary>
		public static string Cookies
		{
			// Empty string when no cookies have been saved.
			get => AppSettings.GetValueOrDefault(WebViewCookiesKey, string.Empty);
			set => AppSettings.AddOrUpdateValue(WebViewCookiesKey, value);
		}
		private const string WebViewCookiesKey = "cookies_key";


		/// <summary>
		/// Gets or sets the user's favorite signer URL.
		/// </summary>
		public static string FavoriteSignerUrl
		{
			get => AppSettings.GetValueOrDefault(FavoriteSignerUrlKey, string.Empty);
			set => AppSettings.AddOrUpdateValue(FavoriteSignerUrlKey, value);
		}
		private const string FavoriteSignerUrlKey = "favorite_key";

		private static DateTimeOffset? FormsVersionInstallDateCache { get; set; }

		/// <summary>
		/// Get forms version install date.
		/// </summary>
		public static DateTimeOffset FormsVersionInstallDate
		{
			get
			{
				// Cached for the process lifetime; the stored value is written only once, when the
				// key is absent.
				if (FormsVersionInstallDateCache == null)
				{
					if (!AppSettings.Contains(InstallDateKey))
					{
						// Stored as a UTC DateTime; read back with a zero offset.
						AppSettings.AddOrUpdateValue(InstallDateKey, DateTimeOffset.Now.UtcDateTime);
					}
					FormsVersionInstallDateCache = new DateTimeOffset(AppSettings.GetValueOrDefault(InstallDateKey, DateTime.MinValue), TimeSpan.Zero);
				}
				return FormsVersionInstallDateCache.Value;
			}
		}
		private const string InstallDateKey = "v3_install_date_key";
	}
}
