/*
 * Serves configuration to clients without authentication. The constructor reads each options
 * object's Value once. The root endpoint builds a new ClientConfiguration from those options, the
 * configuration and flavour services, and a constant. The docs endpoint returns the DocsConfig
 * options object after filling empty collections with defaults and setting the two sign-up flags
 * from the general app settings.
 */
using System;
using System.Linq;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Configuration;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.Flavours;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Controllers
{
	[ApiController]
	[AllowAnonymous]
	[Route("api/app-configuration")]
	public class AppConfigurationController : Controller
	{
		private readonly GeneralConfig generalConfig;

		private readonly AppGeneralConfig appGeneralConfig;
		private readonly MobileAppConfig mobileAppConfig;
		private readonly FirebaseConfig firebaseConfig;
		private readonly DocsConfig docsConfig;
		private readonly ConfigurationService configurationService;
		private readonly IFlavourService flavourService;

		public AppConfigurationController(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appGeneralConfig, IOptions<MobileAppConfig> mobileAppConfig,
			IOptions<FirebaseConfig> firebaseConfig, IOptions<DocsConfig> docsConfig, ConfigurationService configurationService, IFlavourService flavourService)
		{
			this.generalConfig = generalConfig.Value;
			this.appGeneralConfig = appGeneralConfig.Value;
			this.mobileAppConfig = mobileAppConfig.Value;
			this.firebaseConfig = firebaseConfig.Value;
			this.docsConfig = docsConfig.Value;
			this.configurationService = configurationService;
			this.flavourService = flavourService;
		}

		[HttpGet]
		public ClientConfiguration Get()
		{
			return new ClientConfiguration
			{
				AppUrl = configurationService.AppOrSiteUrl,
				AppName = mobileAppConfig.Name,
				AppMinVersion = mobileAppConfig.MinVersion,
				MobileAppAndroidStoreUrl = mobileAppConfig.GetAndroidStoreUrl(),
				MobileAppIOSStoreUrl = mobileAppConfig.GetIOSStoreUrl(),
				IsAppCheckEnabled = firebaseConfig.IsAppCheckEnabled(),
				HidePoweredBy = appGeneralConfig.HidePoweredBy,
				ConfigurableFields = flavourService.ConfigurableFields,
				PasswordPolicy = appGeneralConfig.PasswordPolicy,
				AuthorizationPage = appGeneralConfig.AuthorizationPage,
				IsAccountDeletionEnabled = appGeneralConfig.AccountDeletionMode != 0,
				CurrentAuthorizationRequestVersion = Constants.CurrentAuthorizationRequestVersion
			};
		}

		[HttpGet("docs")]
		public DocsConfig GetDocsConfig()
		{
			var config = docsConfig;

			// Defaults are added only when the collection is empty, so a later call on the same
			// collections leaves them as they are instead of adding duplicates.
			if (!config.PscUrls.Any())
			{
				// With no URLs configured, a single entry is added that pairs BasePscUrl with the
				// general site URL.
				config.PscUrls.Add(config.BasePscUrl, generalConfig.SiteUrl);
			}

			if (!config.IdentifierTypes.Any())
			{
				// With no identifier types configured, every name of the IdentifierTypes enum is
				// listed.
				config.IdentifierTypes.AddRange(Enum.GetNames(typeof(IdentifierTypes)));
			}

			config.IsCertifiedAppSignUpEnabled = appGeneralConfig.AppSignUpEnabled;
			// Uncertified sign-up needs sign-up enabled and no certificate requirement; for
			// example, enabled with a required certificate gives certified true and uncertified
			// false.
			config.IsUncertifiedAppSignUpEnabled = appGeneralConfig.AppSignUpEnabled && !appGeneralConfig.RequireCertificateForAppSignUp;

			return docsConfig;
		}
	}
}
