/*
 * Settings for one named Dinamo key store: its address and login, how long fetched dates stay
 * cached, and a switch for legacy operations.
 */
using Melsano.Amplia.Api;
using System;

namespace Melsano.Amplia.Site.KeyStores.Dinamo;

public class DinamoKeyStoreConfig : KeyStoreConfig
{

	public override KeyStoreTypes Type => KeyStoreTypes.Dinamo;

	public string Address { get; set; }

	public string User { get; set; }

	public string Password { get; set; }

	public TimeSpan DateCacheDuration { get; set; } = TimeSpan.FromMinutes(5);

	/// <summary>
	/// Minutes view of DateCacheDuration: the default reads as 5, and setting 2.5 stores 2 min 30
	/// s.
	/// </summary>
	public double DateCacheDurationMinutes
	{
		get => DateCacheDuration.TotalMinutes;
		set => DateCacheDuration = TimeSpan.FromMinutes(value);
	}

	public bool UseLegacyOperations { get; set; } = false;

	public DinamoKeyStoreConfig(string name) :
		base(name)
	{ }

}
