/*
 * Declares a document generator that writes order documents into streams supplied by the caller.
 * These cover agreement previews, validation agreements with an optional seal certificate or left
 * unsigned, dossiers, audit trails, revocation letters and a CNPJ enterprise query proof.
 * AuditTrailSupported tells callers whether this generator supports the audit trail.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Pki;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;

public interface IDocumentGenerator
{
    public bool AuditTrailSupported { get; }

    public Task GenerateAgreementPreviewAsync(Order order, Stream stream);

    public Task GenerateValidationAgreementAsync(Order order, Stream stream, PKCertificate sealCert = null);

    /// <summary>
    /// Synchronous, unlike most members here. It reads one stream and writes the filled copy to a
    /// second stream, using the public key hash and optional crypto device info.
    /// </summary>
    public void FillAgreementBlanks(string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo, Stream streamIn, Stream streamOut);

    public Task GenerateDossierAsync(Order order, Stream outStream, List<HolderFile> recentlyUploadedHolderFiles = null);

    public Task GenerateAuditTrailAsync(Order order, AuditTrailModel trail, IDictionary<int, EventData> eventDatas, Stream outStream);

    public Task GenerateRevocationRequestLetterAsync(Order order, Stream stream);

    public Task GenerateAgentRevocationLetterAsync(Order order, Stream stream, Api.Orders.StartAgentRevocationRequest request);

    public Task GenerateValidationAgreementUnsignedAsync(Order order, Stream stream, string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo);

    /// <summary>
    /// Writes the CNPJ enterprise query proof of the order to the stream (synchronously).
    /// </summary>
    public void GenerateQueryCnpjEnterprise(
        Order order,
        Melsano.SerproClient.Api.CnpjEnterpriseV2.CnpjEnterpriseV2Result result,
        Stream stream);
}
