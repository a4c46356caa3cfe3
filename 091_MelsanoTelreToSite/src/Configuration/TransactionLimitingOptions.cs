using System;
using System.Collections.Generic;
using Melsano.TelreTo.Api;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Monthly transaction limits per transaction type (a subscription's own limit wins), the usage
/// ratio that raises a warning and how long counted usage stays cached.
/// </summary>
public class TransactionLimitingOptions
{
	public bool Enabled { get; set; }
	public Dictionary<TransactionTypesV2, int> TransactionLimits { get; set; } = new();
	public double WarningRatio { get; set; } = 0.8;
	public TimeSpan CacheDuration { get; set; } = TimeSpan.FromMinutes(5);
}

/// <summary>
/// Binds the options from the "TransactionLimiting" section.
/// </summary>
public class TransactionLimitingConfigurator(IConfiguration configuration) : IConfigureOptions<TransactionLimitingOptions>
{
	public void Configure(TransactionLimitingOptions options) => configuration.GetSection("TransactionLimiting").Bind(options);
}
