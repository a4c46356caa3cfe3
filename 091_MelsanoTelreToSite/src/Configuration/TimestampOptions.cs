using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// The "Timestamp" section: the timestamp tiers offered, the providers (timestamp authorities)
/// that serve them, retries and how long request history is kept.
/// </summary>
public class TimestampOptions
{
	public List<TimestampTierOptions> Tiers { get; set; } = new();
	public List<TimestampProviderOptions> Providers { get; set; } = new();
	public int MaxTryCount { get; set; } = 3;
	public TimeSpan RetryDelay { get; set; } = TimeSpan.FromMilliseconds(1500);
	public bool StoreMessages { get; set; }
	public bool HistoryCleanupEnabled { get; set; }
	public TimeSpan HistoryRetentionPeriod { get; set; } = TimeSpan.FromDays(90);
}

public class TimestampTierOptions : TimestampCommonOptions
{
	/// <summary>
	/// A restricted tier is offered only to subscriptions allowed to use it.
	/// </summary>
	public bool Restricted { get; set; }
}

/// <summary>
/// A timestamp authority: its address and protocol, how the site authenticates to it and how its
/// server certificate is checked, and the tiers it serves (comma-separated names; none means all
/// enabled tiers).
/// </summary>
public class TimestampProviderOptions : TimestampCommonOptions
{
	public string Url { get; set; }
	/// <summary>
	/// Providers of a tier are tried by ascending priority.
	/// </summary>
	public uint Priority { get; set; }
	public TimestampingProtocols Protocol { get; set; }
	public string Method { get; set; } = "POST";
	public TimestampAuthenticationMethods AuthenticationMethod { get; set; }
	public string Username { get; set; }
	public string Password { get; set; }
	public string BearerToken { get; set; }
	public string ApiKey { get; set; }
	public string AuthorizationHeader { get; set; }
	public string PfxContent { get; set; }
	public string PfxPath { get; set; }
	public string PfxPassword { get; set; }
	public string CertificateThumbprint { get; set; }
	public StoreLocation? CertificateStore { get; set; }
	public string ServerCertificateThumbprint { get; set; }
	public bool DangerousAcceptAnyServerCertificate { get; set; }
	public string DefaultPolicy { get; set; }
	public bool StoreRawResponses { get; set; }
	public string Tiers { get; set; }

	public List<string> GetTierList()
		=> string.IsNullOrWhiteSpace(Tiers)
			? null
			: Tiers.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
}

/// <summary>
/// Binds the options from the "Timestamp" section; built before the container so the providers'
/// HTTP clients can be registered at start.
/// </summary>
public class TimestampConfigurator(IConfigurationSection section) : IConfigureOptions<TimestampOptions>
{
	public void Configure(TimestampOptions options) => section.Bind(options);
}
