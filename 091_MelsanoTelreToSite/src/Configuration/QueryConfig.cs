using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Time quotas of the counting and first-match queries; named options (by entity type name) hold
/// per-entity quotas.
/// </summary>
public class QueryConfig
{
	public TimeSpan? CountTimeQuota { get; set; }
	public TimeSpan? FirstOrDefaultTimeQuota { get; set; }
}

/// <summary>
/// Binds the unnamed options from the "Queries" section and each named options from its
/// subsection of the same name.
/// </summary>
public class QueryConfigurator(IConfigurationSection section) : IConfigureNamedOptions<QueryConfig>
{
	public void Configure(QueryConfig options) => section.Bind(options);

	public void Configure(string? name, QueryConfig options)
	{
		if (string.IsNullOrEmpty(name))
		{
			Configure(options);
		}
		else
		{
			section.GetSection(name).Bind(options);
		}
	}
}
