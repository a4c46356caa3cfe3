namespace Melsano.PkiExpress.Configuration {
	/// <summary>
	/// The settings the config command reads and writes (see ConfigManager and Program.configure).
	/// </summary>
	internal enum Settings {
		LogDir,
		LogLevel,
		ProxyHost,
		ProxyPort,
		ProxyUsername,
		ProxyPassword,
		CrlDownloadTimeout,
		CAIssuersDownloadTimeout,
		TimestampRequestTimeout,
	}
}
