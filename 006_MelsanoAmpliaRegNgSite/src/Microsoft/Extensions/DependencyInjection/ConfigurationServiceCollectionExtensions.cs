/*
 * Binds named configuration sections to option classes and registers the configurators that fill
 * or adjust further options. The constants are the section keys. AddAppConfiguration passes each
 * key to GetSection and Configure<T>, so values are read when an options type is first resolved,
 * not at registration. Some option types have no section here and are built only by an
 * IConfigureOptions implementation. SealCertificateConfig gets both a bound section and a
 * configurator. Configure steps run in registration order, so its configurator sees the bound
 * values.
 */
using Melsano.AmpliaRegNg.Site;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ConfigurationServiceCollectionExtensions
    {
        /// <summary>
        /// Each key is taken from the constant's own name through nameof, so renaming a constant
        /// also changes the section it reads.
        /// </summary>
        public const string General = nameof(General);
        public const string JobSchedules = nameof(JobSchedules);
        public const string Order = nameof(Order);
        public const string CertificateRenewalAlert = nameof(CertificateRenewalAlert);
        public const string Maps = nameof(Maps);
        public const string CertificateType = nameof(CertificateType);
        public const string SealCertificate = nameof(SealCertificate);
        public const string Jitsi = nameof(Jitsi);
        public const string Serpro = nameof(Serpro);
        public const string RfbQuery = nameof(RfbQuery);
        public const string HolderFileTypes = nameof(HolderFileTypes);
        public const string NorletraPSBio = nameof(NorletraPSBio);
        public const string AscertiaAdss = nameof(AscertiaAdss);
        /// <summary>
        /// Unlike the others, these are literal upper-case strings. Configuration key lookup
        /// ignores case, so "SMS" and "Sms" reach the same section.
        /// </summary>
        public const string Sms = "SMS";
        public const string Saf = "SAF";
        public const string PkiBrazilDailyReport = nameof(PkiBrazilDailyReport);
        public const string GoogleMaps = nameof(GoogleMaps);
        public const string Amplia = nameof(Amplia);
        public const string Audit = nameof(Audit);
        public const string Acertpix = nameof(Acertpix);
        public const string VideoIdentification = nameof(VideoIdentification);
        public const string VideoconferenceCache = nameof(VideoconferenceCache);
        public const string NorletraBioService = nameof(NorletraBioService);
        public const string Otp = nameof(Otp);
        public const string Geolocation = nameof(Geolocation);
        public const string TelreToWidget = nameof(TelreToWidget);
        public const string PublicContact = nameof(PublicContact);
        public const string Localizer = nameof(Localizer);
        public const string Alert = nameof(Alert);
        public const string PortalTransparencia = nameof(PortalTransparencia);

        /// <summary>
        /// This method only registers; nothing is read until an options type is requested. A
        /// missing section gives an empty section, which leaves that type at its default values
        /// instead of failing.
        /// </summary>
        public static IServiceCollection AddAppConfiguration(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<AppGeneralConfig>(configuration.GetSection(General));
            services.Configure<JobScheduleConfig>(configuration.GetSection(JobSchedules));
            services.Configure<OrderConfig>(configuration.GetSection(Order));
            services.Configure<CertificateTypeConfig>(configuration.GetSection(CertificateType));
            services.Configure<CertificateRenewalAlertConfig>(configuration.GetSection(CertificateRenewalAlert));
            services.Configure<MapsConfig>(configuration.GetSection(Maps));
            services.Configure<JitsiConfig>(configuration.GetSection(Jitsi));
            services.Configure<VideoIdentificationConfig>(configuration.GetSection(VideoIdentification));
            services.Configure<SerproConfig>(configuration.GetSection(Serpro));
            services.Configure<SealCertificateConfig>(configuration.GetSection(SealCertificate));
            services.Configure<RfbQueryConfig>(configuration.GetSection(RfbQuery));
            services.Configure<SafConfig>(configuration.GetSection(Saf));
            services.Configure<PkiBrazilDailyReportConfig>(configuration.GetSection(PkiBrazilDailyReport));
            services.Configure<GoogleMapsConfig>(configuration.GetSection(GoogleMaps));
            services.Configure<AuditConfig>(configuration.GetSection(Audit));
            services.Configure<VideoconferenceCacheConfig>(configuration.GetSection(VideoconferenceCache));
            services.Configure<NorletraBioServiceConfig>(configuration.GetSection(NorletraBioService));
            services.Configure<GeolocationConfig>(configuration.GetSection(Geolocation));
            services.Configure<TelreToWidgetConfig>(configuration.GetSection(TelreToWidget));
            services.Configure<PublicContactConfig>(configuration.GetSection(PublicContact));
            services.Configure<LocalizerConfig>(configuration.GetSection(Localizer));
            services.Configure<AlertConfig>(configuration.GetSection(Alert));
            services.Configure<PortalTransparenciaConfig>(configuration.GetSection(PortalTransparencia));
            // FileNames is not bound from a section here. Its values come from
            // FileNamesConfigurator, a singleton resolved from the container, so it can take
            // injected dependencies.
            services.AddSingleton<IConfigureOptions<FileNames>, FileNamesConfigurator>();

            services.Configure<NorletraPSBioConfig>(configuration.GetSection(NorletraPSBio));
            services.Configure<AscertiaAdssConfig>(configuration.GetSection(AscertiaAdss));

            services.Configure<AppSmsOptions>(configuration.GetSection(Sms));

            services.Configure<AppAmpliaOptions>(configuration.GetSection(Amplia));

            services.Configure<AcertpixConfig>(configuration.GetSection(Acertpix));

            // These configurators are singletons built by the container. The MvcOptions and
            // HeaderPolicySetOptions ones adjust framework and library settings rather than the
            // app's own config classes.
            services.AddSingleton<IConfigureOptions<HolderFileTypesConfig>, HolderFileTypesConfigurator>();
            services.AddSingleton<IConfigureOptions<DeviceCertificatesConfig>, DeviceCertificatesConfigurator>();
            services.AddSingleton<IConfigureOptions<ThemesConfig>, ThemesConfigurator>();
            services.AddSingleton<IConfigureOptions<SealCertificateConfig>, SealCertificateConfigurator>();
            services.AddSingleton<IConfigureOptions<Microsoft.AspNetCore.Mvc.MvcOptions>, AppMvcConfigurator>();
            services.AddSingleton<IConfigureOptions<Melsano.Commons.SecurityHeaders.Configuration.HeaderPolicySetOptions>, AppHeaderPolicySetConfigurator>();
            services.AddSingleton<IConfigureOptions<CertificateFormatConfig>, CertificateFormatConfigurator>();
            // Unlike the others, OtpConfigurator is constructed here, and the Otp section is
            // handed to it directly instead of being injected.
            services.AddSingleton<IConfigureOptions<OtpConfig>>(new OtpConfigurator(configuration.GetSection(Otp)));
            // Registered as post-configure, so it runs after every configure step, including the
            // PublicContact section binding, and works on the bound values.
            services.AddSingleton<IPostConfigureOptions<PublicContactConfig>, PublicContactConfigurator>();

            return services;
        }
    }
}
