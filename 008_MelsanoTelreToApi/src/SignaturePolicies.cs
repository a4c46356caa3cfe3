namespace Melsano.TelreTo.Api
{
	/// <summary>
	///     Signature policies
	/// </summary>
	public enum SignaturePolicies
	{
		/// <summary>
		/// The ICP-Brasil CAdES-BES signature policy
		/// </summary>
		Basic = 0,
		/// <summary>
		/// The ICP-Brasil CAdES-T signature policy
		/// </summary>
		WithTime = 1
	}
}
