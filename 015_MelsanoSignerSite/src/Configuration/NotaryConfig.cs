/*
 * Describes one notary service by its type, application key and optional endpoint. Extension
 * methods map the type to an endpoint, display names, a logo file and a validation stamp layout.
 * DaltalinSiscebi has names but no built-in endpoint and no stamp layout. IsTypeSupported checks
 * the NotarizeConfig as a whole.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{
    public class NotaryConfig
    {
        public NotaryTypes Type { get; set; }

        public string ApplicationKey { get; set; }

        public string EndpointUrl { get; set; }
    }

    public static class NotaryConfigExtensions
    {
        /// <summary>
        /// A configured EndpointUrl takes precedence. Otherwise only PrivetraDalvanex and PrivetraNested fall
        /// back to built-in hosts.
        /// </summary>
        public static Uri GetEndpointUrl(this NotaryConfig config, bool throwException = true)
        {
            var endpointUrl = config.EndpointUrl;

            if (string.IsNullOrEmpty(endpointUrl))
            {
                // Types other than the two Privetra ones keep the empty value, which then reaches
                // the check below.
                endpointUrl = config.Type switch
                {
                    NotaryTypes.PrivetraDalvanex => "https://assinador.registrodeimoveis.org.br",
                    NotaryTypes.PrivetraNested => "https://assinador.privetra.org.br",
                    _ => endpointUrl
                };
            }

            if (string.IsNullOrEmpty(endpointUrl))
            {
                // With throwException false, an unsupported type returns null, so callers must
                // handle null.
                if (!throwException)
                    return null;
                throw new NotSupportedException($"Notary {config.Type} is not supported");
            }

            // new Uri throws UriFormatException when the configured string is not a valid absolute
            // URI.
            return new Uri(endpointUrl);
        }

		/// <summary>
		/// Gives the institution name. Unknown types get an empty string.
		/// </summary>
		public static string GetName(this NotaryConfig config)
			=> config.Type switch
			{
				NotaryTypes.DaltalinSiscebi => "Colégio Notarial do Brasil",
				NotaryTypes.PrivetraDalvanex => "Registro de Imóveis do Brasil",
				NotaryTypes.PrivetraNested => "Operador Nacional do Sistema de Registro Eletrônico",
				_ => ""
			};

        /// <summary>
        /// Gives the signing site name, which differs from GetName for the two Privetra types.
        /// DaltalinSiscebi gets the same text from both methods.
        /// </summary>
        public static string GetSiteName(this NotaryConfig config)
            => config.Type switch
            {
				NotaryTypes.DaltalinSiscebi => "Colégio Notarial do Brasil",
                NotaryTypes.PrivetraDalvanex => "Assinador Registro de Imóveis",
                NotaryTypes.PrivetraNested => "Assinador PRIVETRA",
                _ => string.Empty,
            };

        /// <summary>
        /// Only PrivetraDalvanex uses its own logo. Every other type shares the default file.
        /// </summary>
        public static string GetLogoName(this NotaryConfig config)
            => config.Type switch
            {
                NotaryTypes.PrivetraDalvanex => "cori-val-stamp-logo.png",
                _ => "val-stamp-logo.png",
            };

        /// <summary>
        /// Only PrivetraDalvanex and PrivetraNested have stamp layouts. Any other type throws, so check the type
        /// before calling.
        /// </summary>
        public static ValidationStampConfig GetValidationStampConfig(this NotaryConfig config)
            => config.Type switch
            {
                NotaryTypes.PrivetraDalvanex => new ValidationStampConfig()
                {
                    Enabled = true,
                    AddSimplifiedManifest = true,
                    LogoHeightCentimeters = 2,
                    LogoMarginBottomCentimeters = 1,
                    LogoMarginRightCentimeters = 0,
                    LogoWidthCentimeters = 1,
                    MarginToPageCentimeters = 0.25,
                    ShowLogo = true,
                    TrailingCentimeters = 3.4d
                },
                NotaryTypes.PrivetraNested => new ValidationStampConfig()
                {
                    Enabled = true,
                    AddSimplifiedManifest = true,
                    MarginToPageCentimeters = 0.25,
                    ShowLogo = false,
                    TrailingCentimeters = 3.4
                },
                _ => throw new NotSupportedException($"Notary {config.Type} is not supported"),
            };

        /// <summary>
        /// Returns true if notarizing is enabled and a notary of the given type is configured
        /// </summary>
        public static bool IsTypeSupported(this NotarizeConfig config, NotaryTypes? type)
        {
            if (!config.Enabled)
                return false;

            // A null Notaries list gives false through "== true". A null type never equals a
            // configured type, so it also gives false.
            return config.Notaries?.Any(n => n.Type == type) == true;
        }
    }
}
