/*
 * Holds the site's shared constants: the event id offset, OAuth scope names, default HTTP header
 * names for app check, cloud messaging, device id and version, and captcha tokens. It also holds
 * asset file names, OAuth and direct-authorization routes, an email template name, a request
 * version, a document route and phone country code patterns. Nested static classes group related
 * values. All members are compile-time constants except the one read-only date.
 */
namespace Melsano.Psc.Site.Classes;

public static class Constants
{
	public const int EventIdOffset = 57200;

	public const string OpenIdScope = "openid";
	public const string ProfileScope = "profile";

	public const string DefaultAppCheckHeaderName = "X-Firebase-AppCheck";
	public const string DefaultCloudMessagingHeaderName = "X-Firebase-CloudMessaging";
	public const string DefaultDeviceIdHeaderName = "X-Device-Id";
	public const string DefaultDeviceVersionHeaderName = "X-Device-Version";
	public const string CaptchaHeaderName = "X-Captcha-Token";

	public static class Assets
	{
		/// <summary>
		/// Composite format with a single placeholder, to be filled through string.Format to give
		/// one PDF file name per item.
		/// </summary>
		public const string PinPukCardFormat = "pin-puk-card-{0}.pdf";
		public const string PrivacyPolicyHtml = "privacy-policy.html";
	}

	public static class OAuthRoutes
	{
		public const string AngularAuthorizationPageRoute = "/oauth/authorize";
		public const string CompleteAuthorizationRequestRoute = "v0/oauth/complete-authorize";
	}

	public static class DirectAuthorizationFlow
	{
		public const string DirectAuthorizationEndpoint = "api/authorizations/completion";
		public const string DirectAuthorizationAuthorizeUrl = "direct/authorize";
	}


	public static class EmailTemplates
	{
		public const string SimpleInfo = "SimpleInfo";
	}

	public const int CurrentAuthorizationRequestVersion = 1;

	public const string PendingSignatureDocumentRoute = "/api/pending-signatures/document";

	public static class PhoneCountryCodePatterns
	{
		public const string Brazil = "[^+55]";
		public const string Paraguay = "[^+595]";
	}

	public readonly static DateTimeOffset BogusPastDate = new(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
}
