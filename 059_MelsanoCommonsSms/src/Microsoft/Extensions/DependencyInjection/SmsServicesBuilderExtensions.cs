using System;
using System.Net.Http;
using Melsano.Commons.Sms;
using Melsano.Commons.Sms.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Each Add method returns the same builder, so registrations can be chained.
	/// </summary>
	public static class SmsServicesBuilderExtensions
	{
		/// <summary>
		/// Register a messaging provider.
		/// </summary>
		/// <typeparam name="TProvider">The provider type</typeparam>
		/// <param name="providerType">A unique name to identify the provider type</param>
		public static ISmsServicesBuilder AddProvider<TProvider>(this ISmsServicesBuilder builder, string providerType)
			where TProvider : class, ISmsServiceProvider
		{
			builder.ProviderManager.AddProvider<TProvider>(builder.Services, providerType);

			return builder;
		}

		/// <summary>
		/// Register a messaging provider.
		/// </summary>
		/// <typeparam name="TProvider">The provider type</typeparam>
		/// <typeparam name="TProviderOptions">The provider options type</typeparam>
		/// <param name="providerType">A unique name to identify the provider type</param>
		public static ISmsServicesBuilder AddProvider<TProvider, TProviderOptions>(this ISmsServicesBuilder builder, string providerType)
			where TProvider : class, ISmsServiceProvider
			where TProviderOptions : class
		{
			builder.ProviderManager.AddProvider<TProvider, TProviderOptions>(builder.Services, providerType);

			return builder;
		}

		/// <summary>
		/// Binds global SMS options and currently registered providers options to the given configuration section.
		/// Providers that are registered after this is invoked are automatically configured when they are registered.
		/// </summary>
		public static ISmsServicesBuilder Configure(this ISmsServicesBuilder builder, IConfigurationSection configuration)
		{
			builder.Services.Configure<SmsOptions>(configuration);

			builder.ProviderManager.Configure(builder.Services, configuration);

			return builder;
		}

		/// <summary>
		/// Registers the standard (built-in) messaging providers.
		/// </summary>
		public static ISmsServicesBuilder AddStandardProviders(this ISmsServicesBuilder builder)
		{
			// Names are matched case-insensitively, so a later registration under an equal name
			// replaces the earlier provider type.
			builder
				.AddTwilio()
				.AddTotalVoice()
				.AddZenvia()
				.AddSmsEmpresa()
				.AddSimulator()
				.AddGeneric()
				.AddTigo();

			return builder;
		}

		/// <summary>
		/// Registers the Twilio SMS provider.
		/// </summary>
		/// <param name="setupAction">Optional action to perform configure to configure Twilio options</param>
		public static ISmsServicesBuilder AddTwilio(this ISmsServicesBuilder builder, Action<TwilioOptions> setupAction = null)
		{
			// The setup action is applied before configuration binding that runs later, so bound
			// values can overwrite what it sets when both touch a property.
			if (setupAction != null)
				builder.Services.Configure(setupAction);

			// AddHttpClient registers the provider as a typed client, which is how it receives its
			// HttpClient and gets resolved by type from the container.
			builder.Services.AddHttpClient<TwilioSmsServiceProvider>();
			// The name given here is the value that SmsOptions.Type or FallbackType must hold to
			// select this provider.
			builder.AddProvider<TwilioSmsServiceProvider, TwilioOptions>("Twilio");

			return builder;
		}

		/// <summary>
		/// Registers the Total Voice SMS provider.
		/// </summary>
		/// <param name="setupAction">Optional action to perform configure to configure Total Voice options</param>
		public static ISmsServicesBuilder AddTotalVoice(this ISmsServicesBuilder builder, Action<TotalVoiceOptions> setupAction = null)
		{
			if (setupAction != null)
				builder.Services.Configure(setupAction);

			builder.Services.AddHttpClient<TotalVoiceSmsServiceProvider>();
			builder.AddProvider<TotalVoiceSmsServiceProvider, TotalVoiceOptions>("TotalVoice");

			return builder;
		}

		/// <summary>
		/// Registers the Zenvia SMS provider.
		/// </summary>
		/// <param name="setupAction">Optional action to perform configure to configure Zenvia options</param>
		public static ISmsServicesBuilder AddZenvia(this ISmsServicesBuilder builder, Action<ZenviaOptions> setupAction = null)
		{
			if (setupAction != null)
				builder.Services.Configure(setupAction);

			builder.Services.AddHttpClient<ZenviaSmsServiceProvider>();
			builder.AddProvider<ZenviaSmsServiceProvider, ZenviaOptions>("Zenvia");

			return builder;
		}

		/// <summary>
		/// Registers the SmsEmpresa SMS provider.
		/// </summary>
		/// <param name="setupAction">Optional action to perform configure to configure SmsEmpresa options</param>
		public static ISmsServicesBuilder AddSmsEmpresa(this ISmsServicesBuilder builder, Action<SmsEmpresaOptions> setupAction = null)
		{
			if (setupAction != null)
				builder.Services.Configure(setupAction);

			builder.Services.AddHttpClient<SmsEmpresaSmsServiceProvider>();
			builder.AddProvider<SmsEmpresaSmsServiceProvider, SmsEmpresaOptions>("SmsEmpresa");

			return builder;
		}

		/// <summary>
		/// Registers the Simulator SMS provider.
		/// This provider just logs messages to the SMS provider logger.
		/// </summary>
		public static ISmsServicesBuilder AddSimulator(this ISmsServicesBuilder builder)
		{
			// This provider has no options type, so configuration binding never reaches it and no
			// HttpClient is registered.
			builder.Services.AddTransient<SimulatorSmsServiceProvider>();
			// Registered without options, so Configure adds no binding for it.
			builder.AddProvider<SimulatorSmsServiceProvider>("Simulator");

			return builder;
		}

		/// <summary>
		/// Registers the Generic SMS provider.
		/// </summary>
		/// <param name="setupAction">Optional action to perform configure to configure Generic options</param>
		public static ISmsServicesBuilder AddGeneric(this ISmsServicesBuilder builder, Action<GenericOptions> setupAction = null)
		{
			if (setupAction != null)
				builder.Services.Configure(setupAction);

			builder.Services.AddHttpClient<GenericSmsServiceProvider>();
			builder.AddProvider<GenericSmsServiceProvider, GenericOptions>("Generic");

			return builder;
		}

		/// <summary>
		/// Registers the Tigo SMS provider.
		/// </summary>
		/// <param name="setupAction">Optional action to perform configure to configure Tigo options</param>
		public static ISmsServicesBuilder AddTigo(this ISmsServicesBuilder builder, Action<TigoOptions> setupAction = null)
		{
			if (setupAction != null)
				builder.Services.Configure(setupAction);

			builder.Services.AddHttpClient<TigoSmsServiceProvider>();
			builder.AddProvider<TigoSmsServiceProvider, TigoOptions>("Tigo");

			return builder;
		}
	}
}
