/*
 * Maps trust-service authorization parameters from two source models onto one API model. It copies
 * the auth URL and the service's badge URL, endpoint, provider and name field by field.
 */
namespace Melsano.Signer.Site.Services
{
	using Api = Melsano.Signer.Api.TrustServiceProviders;
	using Cloudhub = Melsano.Cloudhub.Api;
	using Local = Melsano.Pki.BrazilTrustServices;

	internal static class TrustServiceAuthParametersConverter
	{
		public static Api.TrustServiceAuthParametersModel FromBrazilTrustServices(Local.TrustServiceAuthParameters parameters)
		{
			return new Api.TrustServiceAuthParametersModel
			{
				AuthUrl = parameters.AuthUrl,
				ServiceInfo = new Api.TrustServiceInfoModel
				{
					BadgeUrl = parameters.ServiceInfo.BadgeUrl,
					Endpoint = parameters.ServiceInfo.Endpoint,
					Provider = parameters.ServiceInfo.Provider,
					ServiceName = parameters.ServiceInfo.Service.Name
				}
			};
		}

		/// <summary>
		/// Works the same as FromBrazilTrustServices, except the service name comes directly from
		/// ServiceInfo.ServiceName instead of a nested Service object.
		/// </summary>
		public static Api.TrustServiceAuthParametersModel FromCloudhub(Cloudhub.TrustServiceAuthParametersModel parameters)
		{
			return new Api.TrustServiceAuthParametersModel
			{
				AuthUrl = parameters.AuthUrl,
				ServiceInfo = new Api.TrustServiceInfoModel
				{
					BadgeUrl = parameters.ServiceInfo.BadgeUrl,
					Endpoint = parameters.ServiceInfo.Endpoint,
					Provider = parameters.ServiceInfo.Provider,
					ServiceName = parameters.ServiceInfo.ServiceName
				}
			};
		}
	}
}
