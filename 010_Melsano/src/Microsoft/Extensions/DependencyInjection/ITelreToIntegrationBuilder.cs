namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Builder used to configure TelreTo on the <c>IServiceCollection</c>.
	/// </summary>
	public interface ITelreToIntegrationBuilder
	{
		/// <summary>
		/// The <c>IServiceCollection</c> of services this builder configures.
		/// </summary>
		IServiceCollection Services { get; }
	}	
}
