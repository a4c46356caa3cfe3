/*
 * Holds the settings for calls to an external document-check and face-match service: the endpoint,
 * webhook values, server-certificate options and one credential block per service type.
 * GetCredentialConfig maps a service type to its credential block, with both Lite types sharing
 * the DocumentoscopiaLite credentials. IsConfigured is true as soon as any one block has both a
 * client id and a secret.
 */
using Melsano.AmpliaRegNg.Site.Services.Acertpix;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class AcertpixConfig : IHttpClientOptions
{
    public string Endpoint { get; set; } = "https://api.plataformaacertpix.com.br/";
    
    public string? WebhookUrl { get; set; }
    public string? WebhookApiKey { get; set; }
    public string? ServerCertificateThumbprint { get; set; }
    public bool DangerousAcceptAnyServerCertificate { get; set; }
    
    public CredentialConfig DocumentoscopiaPro { get; set; } = new();
    public CredentialConfig DocumentoscopiaScore { get; set; } = new();
    public FacematchConfig Facematch { get; set; } = new();
    public CredentialConfig DocumentoscopiaLite { get; set; } = new();
    
    public Uri GetEndpointUri()
    {
        return new Uri( Endpoint );
    }
    
    /// <summary>
    /// Any service type without an arm here throws NotImplementedException, so each new
    /// AcertpixServiceTypes member needs a mapping before it can be used.
    /// </summary>
    public CredentialConfig GetCredentialConfig( AcertpixServiceTypes type )
    {
        return type switch
        {
            AcertpixServiceTypes.DocumentoscopiaPro => DocumentoscopiaPro,
            AcertpixServiceTypes.DocumentoscopiaScore => DocumentoscopiaScore,
            AcertpixServiceTypes.DocumentoscopiaLite => DocumentoscopiaLite,
            AcertpixServiceTypes.Facematch => Facematch,
            AcertpixServiceTypes.Lite => DocumentoscopiaLite,
            _ => throw new NotImplementedException()
        };
    }

    public bool IsConfigured()
    {
        return DocumentoscopiaPro.IsConfigured()
               || DocumentoscopiaScore.IsConfigured()
               || DocumentoscopiaLite.IsConfigured()
               || Facematch.IsConfigured();
    }
}

public class CredentialConfig
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }

    /// <summary>
    /// Whitespace-only values count as missing, and both fields must be set for a block to count as
    /// configured.
    /// </summary>
    public bool IsConfigured()
    {
        return !string.IsNullOrWhiteSpace( ClientId ) && !string.IsNullOrWhiteSpace( ClientSecret );
    }
}

public class FacematchConfig : CredentialConfig
{
    /// <summary>
    /// Used when configuration sets no value.
    /// </summary>
    public int MinSimilarityThreshold { get; set; } = 95;
}
