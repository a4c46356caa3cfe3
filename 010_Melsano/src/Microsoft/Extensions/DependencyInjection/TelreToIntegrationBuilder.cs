namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Builder used to configure TelreTo on the <c>IServiceCollection</c>.
	/// </summary>
	internal class TelreToIntegrationBuilder : ITelreToIntegrationBuilder
	{
		public IServiceCollection Services { get; }

		/// <summary>
		/// Holds the collection so that extension methods can add further configuration after
		/// AddTelreTo.
		/// </summary>
		public TelreToIntegrationBuilder(IServiceCollection services)
		{
			Services = services;
		}
	}
}
