/*
 * Describes the notaries available for notarization and maps each notary type to an endpoint,
 * display names, a logo file and a validation stamp layout. NotarizeConfig holds a global switch
 * and the configured NotaryConfig entries, and IsTypeSupported needs both the switch and a
 * matching entry. Types with no built-in mapping fall back to the configured URL, empty names and
 * the generic logo; asking for their stamp throws.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration;

public class NotarizeConfig
{
    public bool Enabled { get; set; }

    public List<NotaryConfig> Notaries { get; set; }
}

public class NotaryConfig
{
    public NotaryTypes Type { get; set; }

    public string ApplicationKey { get; set; }

    public string EndpointUrl { get; set; }
}

public static class NotaryConfigExtensions
{
    public static Uri GetEndpointUrl(this NotaryConfig config, bool throwException = true)
    {
        var url = config.EndpointUrl;
        // A configured EndpointUrl always wins; only when it is null or empty do RegistroDeImoveis
        // and PRIVETRA fall back to their built-in addresses, and every other type stays empty.
        if(string.IsNullOrEmpty(url))
            url = config.Type switch
            {
                NotaryTypes.RegistroDeImoveis => "https://assinador.registrodeimoveis.org.br",
                NotaryTypes.PRIVETRA => "https://assinador.privetra.org.br",
                _ => url
            };
        if(string.IsNullOrEmpty(url))
        {
            // With throwException false the caller gets null instead of an exception, for example
            // for ColegioNotarialDoBrasil with no EndpointUrl.
            if(!throwException)
                return null;
            throw new NotSupportedException($"Notary {config.Type} is not supported");
        }
        
        return new Uri(url);
    }
    
    public static string GetName(this NotaryConfig config)
    {
        return config.Type switch
        {
            NotaryTypes.ColegioNotarialDoBrasil => "Colégio Notarial do Brasil",
            NotaryTypes.RegistroDeImoveis => "Registro de Imóveis do Brasil",
            NotaryTypes.PRIVETRA => "Operador Nacional do Sistema de Registro Eletrônico",
            _ => ""
        };
    }
    
    public static string GetSiteName(this NotaryConfig config)
    {
        return config.Type switch
        {
            NotaryTypes.ColegioNotarialDoBrasil => "Colégio Notarial do Brasil",
            NotaryTypes.RegistroDeImoveis => "Assinador Registro de Imóveis",
            NotaryTypes.PRIVETRA => "Assinador PRIVETRA",
            _ => string.Empty
        };
    }
    
    /// <summary>
    /// Only RegistroDeImoveis has its own logo; every other type uses the generic file.
    /// </summary>
    public static string GetLogoName(this NotaryConfig config)
    {
        return config.Type switch
        {
            NotaryTypes.RegistroDeImoveis => "cori-val-stamp-logo.png",
            _ => "val-stamp-logo.png"
        };
    }
    
    /// <summary>
    /// Each call builds a new stamp config. RegistroDeImoveis gets a sized logo, PRIVETRA hides the
    /// logo, and any other type, ColegioNotarialDoBrasil included, throws.
    /// </summary>
    public static ValidationStampConfig GetValidationStampConfig(this NotaryConfig config)
    {
        return config.Type switch
        {
            NotaryTypes.RegistroDeImoveis => new ValidationStampConfig
            {
                Enabled = true,
                AddSimplifiedManifest = true,
                LogoHeightCentimeters = 2.0,
                LogoMarginBottomCentimeters = 1,
                LogoMarginRightCentimeters = 0,
                LogoWidthCentimeters = 1.0,
                MarginToPageCentimeters = 0.25,
                ShowLogo = true,
                TrailingCentimeters = 3.4
            },
            NotaryTypes.PRIVETRA => new ValidationStampConfig
            {
                Enabled = true,
                AddSimplifiedManifest = true,
                MarginToPageCentimeters = 0.25,
                ShowLogo = false,
                TrailingCentimeters = 3.4
            },
            _ => throw new NotSupportedException($"Notary {config.Type} is not supported")
        };
    }
    
    public static bool IsTypeSupported(this NotarizeConfig config, NotaryTypes? type)
    {
        if(!config.Enabled)
            return false;

        // A null Notaries list gives false, and a null type matches no entry because each entry's
        // Type is a plain enum.
        return config.Notaries?.Any(n => n.Type == type) == true;
    }
}
