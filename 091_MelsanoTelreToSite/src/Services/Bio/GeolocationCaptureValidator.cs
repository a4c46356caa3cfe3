/*
 * Validates the latitude, longitude and accuracy strings of a capture and returns them as strings,
 * throwing an ApiException on bad input. Each value must be a plain decimal literal of at most
 * MaxRawLength characters, must parse as a decimal, and must fall in its range. Decimal places
 * beyond MaxDecimalPlaces are cut off, not rounded.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Geolocation;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Storage;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Melsano.TelreTo.Site.Services.Bio;

public static class GeolocationCaptureValidator
{
	/// <summary>Maximum number of decimal places allowed in the stored coordinates.</summary>
	internal const int MaxDecimalPlaces = 15;

	/// <summary>Maximum length of a raw numeric string before it is rejected outright.</summary>
	internal const int MaxRawLength = 32;

	/// <summary>Upper bound for the <c>accuracy</c> field, in meters.</summary>
	internal const decimal MaxAccuracyMeters = 20_000_000;

	/// <summary>
	/// Accepts only plain decimal literals (no exponent, hex, infinity or NaN).
	/// </summary>
	private static readonly Regex numberRegex = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?$", RegexOptions.Compiled);

	public static GeolocationCaptureData ValidateAndNormalize(IGeolocationCaptureModel capture)
	{
		return new GeolocationCaptureData
		{
			Latitude = ValidateAndNormalizeValue(capture.Latitude, "latitude", -90, 90, required: true),
			Longitude = ValidateAndNormalizeValue(capture.Longitude, "longitude", -180, 180, required: true),
			Accuracy = ValidateAndNormalizeValue(capture.Accuracy, "accuracy", 0, MaxAccuracyMeters, required: false),
		};
	}

	/// <summary>
	/// A blank or out-of-range value throws when it is required; an optional value (accuracy) that
	/// is blank or out of range becomes null instead.
	/// </summary>
	internal static string ValidateAndNormalizeValue(string value, string fieldName, decimal min, decimal max, bool required)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			if (required)
			{
				throw badValue(fieldName, min, max);
			}
			return null;
		}

		// The regex rejects forms such as "+1", "01", ".5", "1." and "1e3"; the cheaper length
		// limit is checked first.
		if (value.Length > MaxRawLength || !numberRegex.IsMatch(value))
		{
			throw badValue(fieldName, min, max);
		}

		// A 32-digit integer passes both the regex and the length limit but overflows decimal, so
		// TryParse fails and this throws.
		if (!decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var parsed))
		{
			throw badValue(fieldName, min, max);
		}

		if (parsed < min || parsed > max)
		{
			if (required)
			{
				throw badValue(fieldName, min, max);
			}
			return null;
		}

		// The original text is returned, not the parsed decimal; "1.1234567890123456789" has 19
		// decimals and is cut to "1.123456789012345".
		var dotIndex = value.IndexOf('.');
		if (dotIndex >= 0 && value.Length - dotIndex - 1 > MaxDecimalPlaces)
		{
			value = value.Substring(0, dotIndex + 1 + MaxDecimalPlaces);
		}

		return value;
	}

	private static ApiException badValue(string fieldName, decimal min, decimal max)
	{
		return new ApiException(
			ErrorCodesV2.InvalidValueForAttribute,
			$"Invalid geolocation capture: '{fieldName}' must be a plain decimal number between {min} and {max}.");
	}
}
