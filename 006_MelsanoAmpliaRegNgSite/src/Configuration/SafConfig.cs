namespace Melsano.AmpliaRegNg.Site.Configuration;

public class SafConfig
{
    // Enables or disables the SAF integration
    public bool Enabled { get; set; }

    // Endpoint da API do SAF (apenas para testes, nao usado em produçao)
    public string Endpoint { get; set; }

    // Certificado de cliente para autenticação
    public string PfxContent { get; set; }

    // Path para o certificado de cliente para autenticação
    public string PfxPath { get; set; }

    // Senha do certificado de cliente para autenticação
    public string PfxPassword { get; set; }

    // Cache timeout
    public TimeSpan CacheTimeout { get; set; } = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Mirrors CacheTimeout; 0.5 minutes sets 30 seconds.
    /// </summary>
    public double CacheTimeoutMinutes 
    { 
        get => CacheTimeout.TotalMinutes;
        set => CacheTimeout = TimeSpan.FromMinutes(value);
    }

    // Thumbprint SHA-1 do certificado de servidor aceito
    public string ServerCertificateThumbprint { get; set; }

    // Desabilita a validação do certificado do servidor
    public bool DangerousAcceptAnyServerCertificate { get; set; }

    public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Mirrors SendTimeout; the default reads as 1 minute.
    /// </summary>
    public double SendTimeoutMinutes
    {
        get => SendTimeout.TotalMinutes;
        set => SendTimeout = TimeSpan.FromMinutes(value);
    }

    // Maximum number of entities in a batch sync
    public int BatchSyncSize { get; set; } = 100;
}
