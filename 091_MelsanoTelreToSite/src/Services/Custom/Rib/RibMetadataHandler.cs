/*
 * Validates, auto-fills and merges document metadata. Validate allows at most one non-empty
 * 'cartorio' and one 'cns', and rewrites 'cns' in place as six digits. When isFinal is true, both
 * entries are required unless RequireOfficeMetadata is off; in that case a missing entry is only
 * logged. Validate rejects a caller-supplied 'validade' because AutoFill writes that key itself.
 * Merge overwrites 'cns' and 'cartorio' but appends every other key, which keeps the single-value
 * rule.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.TelreTo.Site.Services.Custom.Rib;

public class RibMetadataHandler : IMetadataHandler
{
	#region Fields

	private readonly IOptions<GeneralConfig> generalConfig;
	private readonly IOptions<RibConfig> ribConfig;
	private readonly ILogger<RibMetadataHandler> logger;

	#endregion

	/// <summary>
	/// Keys that Merge replaces instead of appending to.
	/// </summary>
	private static readonly HashSet<string> UniqueMetadataNames = new HashSet<string>
	{
		"cns",
		"cartorio"
	};

	private const string ValidityDateFormat = "yyyy-MM-dd";

	#region Constructor

	public RibMetadataHandler(
		IOptions<GeneralConfig> generalConfig,
		IOptions<RibConfig> ribConfig,
		ILogger<RibMetadataHandler> logger)
	{
		this.generalConfig = generalConfig;
		this.ribConfig = ribConfig;
		this.logger = logger;
	}

	#endregion

	#region IMetadataHandler implementation

	public object ClientConfig => new
	{
		requiresOfficeMetadataOnSubscriptionForm = ribConfig.Value.RequireOfficeMetadataOnSubscriptionForm
	};

	public bool Validate(NameValueCollection metadata, bool isFinal, out string failReason)
	{
		// Validate 'metadata.cartorio'
		var cartorioNames = metadata.GetValues("cartorio");
		// GetValues returns null for an absent key, so an absent and an empty entry both reach the
		// isFinal branch.
		if (cartorioNames is not null && cartorioNames.Any())
		{
			if (cartorioNames.Length > 1)
			{
				failReason = "Only one 'cartorio' metadata can be specified";
				return false;
			}
			var cartorioName = cartorioNames.First();
			if (string.IsNullOrEmpty(cartorioName))
			{
				failReason = "The 'cartorio' metadata cannot be empty";
				return false;
			}
		}
		else if (isFinal)
		{
			if (ribConfig.Value.RequireOfficeMetadata)
			{
				failReason = "The 'cartorio' metadata must be specified";
				return false;
			}
			logMissingMetadataAllowed("cartorio");
		}

		// Validate 'metadata.cns'
		var cnsValues = metadata.GetValues("cns");
		if (cnsValues is not null && cnsValues.Any())
		{
			if (cnsValues.Length > 1)
			{
				failReason = "Only one 'cns' metadata can be specified";
				return false;
			}
			var cns = cnsValues.First();
			if (string.IsNullOrEmpty(cns))
			{
				failReason = "The 'cns' metadata cannot be empty";
				return false;
			}
			// The digit check runs on the stripped text, but the error messages quote the caller's
			// original value.
			var cnsNumber = EngineUtil.RemovePunctuation(cns);
			if (!Regex.IsMatch(cnsNumber, @"^\d+$"))
			{
				failReason = $"Invalid '{"cns"}' metadata: '{cns}' (not a number)";
				return false;
			}
			// TryParse also fails on digit strings beyond int range, so those fall into the
			// too-many-digits branch as well.
			if (!int.TryParse(cnsNumber, out var cnsInt) || cnsInt >= 1000000) // only 6-digit numbers are expected
			{
				failReason = $"Invalid '{"cns"}' metadata: '{cns}' (too many digits)";
				return false;
			}
			// Example: '1234' parses to 1234 and is stored back as '001234', replacing the
			// caller's value.
			var _cns = cnsInt.ToString("D6");
			metadata.Set("cns", _cns);
		}
		else if (isFinal)
		{
			if (ribConfig.Value.RequireOfficeMetadata)
			{
				failReason = "The 'cns' metadata must be specified";
				return false;
			}
			logMissingMetadataAllowed("cns");
		}

		// Validate 'metadata.validade'
		var validade = metadata.GetValues("validade");
		// Any value is rejected, even an empty one.
		if (validade is not null && validade.Any())
		{
			failReason = $"Metadata 'validade' cannot be specified (it is automatically generated)";
			return false;
		}

		failReason = null;
		return true;
	}

	private void logMissingMetadataAllowed(string metadataName)
	{
		logger.LogWarning("Allowing document without required metadata '{MetadataName}'", metadataName);
	}

	public void AutoFill(NameValueCollection metadata)
	{
		// metadata.validade
		var validity = DateTimeOffset.Now.AddDays(ribConfig.Value.DocumentValidityDays);
		// Date is taken after converting to the configured default zone, so the day counts in that
		// zone rather than the server's; for example, 30 days after the 1st of a 31-day month
		// gives the 31st.
		var validityDate = TimeZoneInfo.ConvertTime(validity, generalConfig.Value.GetDefaultTimeZoneInfo()).Date;
		metadata.Set("validade", validityDate.ToString(ValidityDateFormat));
	}

	public void Merge(NameValueCollection collection, NameValueCollection items)
	{
		foreach (string paramName in items.AllKeys)
		{
			// The indexer joins all of the item's values with commas, so a multi-valued entry
			// arrives here as one value.
			if (UniqueMetadataNames.Contains(paramName))
				collection[paramName] = items[paramName];
			else
				foreach (string value in items.GetValues(paramName))
					collection.Add(paramName, value);
		}
	}
	#endregion
}
