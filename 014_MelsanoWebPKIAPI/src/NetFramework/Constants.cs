namespace Melsano.WebPki.NetFramework {

	/// <summary>
	/// Names RegistryNetworkCredentialStore uses (written from that caller): the constructor's
	/// parameter name and the registry value names of a stored proxy credential, each written and
	/// read only by that store.
	/// </summary>
	internal static class Constants {
		public const string ParamRegistry = "registryKey";
		public const string ValueUserName = "UserName";
		public const string ValuePassword = "Password";
		public const string ValueDomain = "Domain";
	}
}
