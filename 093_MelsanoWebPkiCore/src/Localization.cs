/*
 * Maps message identifiers to localized dialog text and applies a UI culture taken from a
 * command's language code. Lookups read the dialog resource for CultureInfo.CurrentUICulture, so
 * the language should be set before strings are fetched.
 */
using System;
using Melsano.WebPki.CommonApi;
using System.Globalization;
using Melsano.WebPkiCore.Resources;

namespace Melsano.WebPkiCore;

public static class Localization {

	/// <summary>
	/// Member names double as resource keys, so renaming one changes which entry is looked up.
	/// </summary>
	public enum Messages {
		OK,
		Cancel,

		AuthorizeTitle,
		AuthorizeTitleMulti,

		WebsiteLabel,
		CertificateLabel,
		SignaturesCountLabel,

		DontAskAgain,

		Authorize,
		Password,
		RepeatPassword,

		PasswordPolicyLettersAndNumbers,
		PasswordPolicyUpperAndLower,
		PasswordPolicySpecialChars,

		WaitingInput,

		WrongPassword,
		PasswordTitle,
		EnterPassword,

		PfxPasswordSign,

		PinSignTitle,
		PinListTitle,
		TokenBlocked,
		PinLastTry,
		PinIncorrect,
		EnterPin,
		PinExpired,

		KeysetNotDefined,
		UserCancelled,
		LicenseExpired,
		NoEncapsulatedContent,

		P12ImportTitle,
		PfxPasswordTitle,
		CreatePasswordTitle,
		CreatePfxBackup,
		SignedPdfToMark,
		SavePfxFile,
		PasswordMinLength,
	}

	/// <summary>
	/// Only the first non-empty language is applied; later calls are ignored.
	/// </summary>
	static bool languageSet;

	public static void SetLanguage(CommandMessage commandMessage) {
		try {
			// A null or empty language leaves the culture as it is and does not use up the
			// one-time flag.
			if (string.IsNullOrEmpty(commandMessage.Language)) return;

			if (!languageSet) {
				// The flag is set before the culture is built, so an unknown code still blocks
				// later attempts.
				languageSet = true;

				CultureInfo currentLang = new(commandMessage.Language);
				CultureInfo.CurrentUICulture = currentLang;

				Logger.Trace("Set UI language: " + CultureInfo.CurrentUICulture.Name);
			}
		} catch (Exception e) {
			// Failures, including a null command, are logged rather than thrown.
			Logger.Error($"Error setting UI language ({commandMessage?.Language}): {e}");
		}
	}

	public static string GetString(Messages id) {
		return GetString(id.ToString());
	}

	public static string GetString(string id) {
		// A missing entry returns the key itself, e.g. "PinExpired".
		return DialogResource.ResourceManager.GetString(id.ToString()) ?? id;
	}
}
