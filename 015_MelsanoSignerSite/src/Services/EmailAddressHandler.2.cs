/*
 * Masks the part of an email address before the "@" when configuration enables masking, keeping a
 * few leading characters and replacing the rest with stars; the domain stays unchanged.
 */
using System;
using Melsano.Signer.Site.Configuration;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

public class EmailAddressHandler
{
	private readonly IOptions<AppGeneralConfig> generalConfig;

	public EmailAddressHandler(IOptions<AppGeneralConfig> generalConfig)
	{
		this.generalConfig = generalConfig;
	}

	public string Format(string email)
	{
		// Null or empty input, or disabled masking, returns the address exactly as given.
		if (string.IsNullOrEmpty(email) || !this.generalConfig.Value.MaskUserEmailAddress)
			return email;

		var parts = email.Split("@");
		var username = parts[0];

		return getTermHint(username) + "@" + parts[1];
	}

	private string getTermHint(string username)
	{
		if (username == null)
			throw new ArgumentNullException(nameof(username));

		// Longer names keep more visible characters: "abcdefg" becomes "abc****", "abcd" becomes
		// "ab**", and "ab" becomes "**".
		if (username.Length >= 6)
			return username.Substring(0, 3) + new string('*', username.Length - 3);
		else if (username.Length >= 4)
			return username.Substring(0, 2) + new string('*', username.Length - 2);
		else if (username.Length >= 3)
			return username.Substring(0, 1) + new string('*', username.Length - 1);
		else
			return new string('*', username.Length);
	}
}
