namespace Melsano.AmpliaRegNg.Site
{
    /// <summary>
    /// Server certificate options of the site's outgoing HTTP clients, read by
    /// BaseHttpMessageHandler: accept any certificate, or pin one by its hex thumbprint (the length
    /// selects the hash).
    /// </summary>
    public interface IHttpClientOptions
    {
        bool DangerousAcceptAnyServerCertificate { get; }

        string ServerCertificateThumbprint { get; }
    }
}
