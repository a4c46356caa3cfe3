/*
 * Runs a three-step certificate issuing flow against the AmpliaReg service. StartIssueAsync
 * prepares issuing from an order number and two secrets and returns either a mapped failure or a
 * session plus subject details. GetAgreementAsync sends a CSR, downloads the agreement and returns
 * the hash to sign. CompleteIssueAsync sends that signature and returns the certificate bytes. The
 * remote service returns a State string at each step, which is kept in
 * CertificateIssuingServiceIssueSession and sent back on the next call, so the steps must run in
 * order on the same session object.
 */
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site.Classes;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services.CertificateIssuing;

public class AmpliaRegCertificateIssuingService : ICertificateIssuingService
{
    /// <summary>
    /// Fallback used only when the prepare response leaves KeySize null.
    /// </summary>
    private const int DefaultKeySize = 2048;

    private readonly AmpliaRegNg.Client.IAmpliaRegService ampliaReg;
    private readonly IOptions<AmpliaRegNg.Client.AmpliaRegOptions> ampliaRegOptions;
    /// <summary>
    /// Wrapped in Lazy so the endpoint is read from options at the first agreement download rather
    /// than at construction; BaseAddress is set once, before any request goes through this client.
    /// </summary>
    private readonly Lazy<HttpClient> httpClient;

    public AmpliaRegCertificateIssuingService(
        AmpliaRegNg.Client.IAmpliaRegService ampliaReg,
        IOptions<AmpliaRegNg.Client.AmpliaRegOptions> ampliaRegOptions,
        HttpClient httpClient)
    {
        this.ampliaReg = ampliaReg;
        this.ampliaRegOptions = ampliaRegOptions;
        this.httpClient = new Lazy<HttpClient>(() =>
        {
            // This sets BaseAddress on the injected instance itself, so relative agreement URLs
            // resolve against the configured AmpliaReg endpoint.
            httpClient.BaseAddress = new Uri(this.ampliaRegOptions.Value.Endpoint);

            return httpClient;
        });
    }

    public async Task<CertificateIssuingServiceStartIssueResult> StartIssueAsync(Amplia.Api.ManagedCertificates.StartIssueManagedCertificateRequest request)
    {
        var ampliaRegRequest = new AmpliaRegNg.Api.Orders.PrepareCertificateIssuingRequest
        {
            OrderNumber = request.OrderNumber,
            IssueKey1 = request.IssueSecret,
            IssueKey2 = request.AdditionalIssueSecret
        };

        var ampliaRegResult = await ampliaReg.PrepareCertificateIssuing2Async(ampliaRegRequest);

        var result = new CertificateIssuingServiceStartIssueResult();

        // On failure Success stays false and no session is created; only the failure and lock
        // fields are filled.
        if (!ampliaRegResult.Success)
        {
            // mapFailure looks at the subject authentication failure only when the failure kind is
            // UnableToAuthenticateSubject, and throws NotSupportedException for kinds it does not
            // map, which then escapes this method.
            result.Failure = mapFailure(ampliaRegResult.Failure.Value, ampliaRegResult.Response.AuthenticationResult?.Failure);

            // The order counts as locked exactly when the remote result carries an unlock time,
            // and OrderUnlocksOn copies that time, or null when there is none.
            result.IsOrderLocked = ampliaRegResult.UnlocksOn != null;

            result.OrderUnlocksOn = ampliaRegResult.UnlocksOn;

            return result;
        }

        // Only software key media continues; any other media type is reported as InternalError
        // even though preparation succeeded.
        if (ampliaRegResult.Response.KeyMediaType != AmpliaRegNg.Api.KeyMediaTypes.Software)
        {
            result.Failure = StartIssueManagedCertificateFailures.InternalError;

            return result;
        }

        result.Success = true;

        // The prepared State seeds the session that GetAgreementAsync sends back and then
        // replaces.
        result.Session = new CertificateIssuingServiceIssueSession(ampliaRegResult.Response.State);

        result.KeySize = ampliaRegResult.Response.KeySize ?? DefaultKeySize;
        result.CertificateType = ampliaRegResult.Response.CertificateType;
        result.SubjectIdentifier = ampliaRegResult.Response.SubjectIdentifier;
        result.SubjectDisplayName = ampliaRegResult.Response.SubjectName;
        result.SubjectEmailAddress = ampliaRegResult.Response.HolderEmailAddress;
        // Keeps only digits and plus signs, so "+55 (11) 98765-4321" becomes "+5511987654321"; a
        // null phone yields an empty string, not null.
        result.SubjectMobileNumber = Regex.Replace(ampliaRegResult.Response.HolderPhone ?? "", "[^0-9+]", "");

        result.Metadata = getMetadata(ampliaRegResult);

        return result;
    }

    /// <summary>
    /// Adds only values that are non-empty, under keys from MetadataNames so the metadata provider
    /// can label them; the holder identifier is stored as a formatted CPF when Util.IsValidCpf
    /// accepts it, and unchanged otherwise.
    /// </summary>
    private static NameValueCollection getMetadata(AmpliaRegNg.Client.PrepareCertificateIssuingResult2 ampliaRegResult)
    {
        var metadata = new NameValueCollection();

        if (!string.IsNullOrEmpty(ampliaRegResult.Response.OrganizationIdentifier))
        {
            metadata.Add(AmpliaRegCertificateIssuingMetadataProvider.MetadataNames.OrganizationIdentifier, ampliaRegResult.Response.OrganizationIdentifier);
        }

        if (!string.IsNullOrEmpty(ampliaRegResult.Response.OrganizationName))
        {
            metadata.Add(AmpliaRegCertificateIssuingMetadataProvider.MetadataNames.OrganizationName, ampliaRegResult.Response.OrganizationName);
        }

        if (!string.IsNullOrEmpty(ampliaRegResult.Response.HolderIdentifier))
        {
            if (Util.IsValidCpf(ampliaRegResult.Response.HolderIdentifier, true))
            {
                metadata.Add(AmpliaRegCertificateIssuingMetadataProvider.MetadataNames.HolderCpf, Util.FormatCpf(ampliaRegResult.Response.HolderIdentifier));
            }
            else
            {
                metadata.Add(AmpliaRegCertificateIssuingMetadataProvider.MetadataNames.HolderIdentifier, ampliaRegResult.Response.HolderIdentifier);
            }
        }

        if (!string.IsNullOrEmpty(ampliaRegResult.Response.HolderName))
        {
            metadata.Add(AmpliaRegCertificateIssuingMetadataProvider.MetadataNames.HolderName, ampliaRegResult.Response.HolderName);
        }

        return metadata;
    }

    private StartIssueManagedCertificateFailures mapFailure(AmpliaRegNg.Api.PrepareCertificateIssuingFailures failure,
        AmpliaRegNg.Api.SubjectAuthenticationFailures? authFailure)
    {
        switch (failure)
        {
            case AmpliaRegNg.Api.PrepareCertificateIssuingFailures.UnableToAuthenticateSubject:

                // A null or unlisted authentication failure reaches default and throws rather than
                // giving a generic failure.
                switch (authFailure)
                {
                    // WrongKey and WrongOrExpiredKey both map to the same caller-facing failure.
                    case AmpliaRegNg.Api.SubjectAuthenticationFailures.WrongKey:
                    case AmpliaRegNg.Api.SubjectAuthenticationFailures.WrongOrExpiredKey:
                        return StartIssueManagedCertificateFailures.WrongOrExpiredKey;

                    case AmpliaRegNg.Api.SubjectAuthenticationFailures.KeyExpired:
                        return StartIssueManagedCertificateFailures.ExpiredKey;

                    default:
                        throw new NotSupportedException($"Unsupported {nameof(AmpliaRegNg.Api.SubjectAuthenticationFailures)}: {authFailure}");
                }

            case AmpliaRegNg.Api.PrepareCertificateIssuingFailures.Locked:

                return StartIssueManagedCertificateFailures.OrderLocked;

            default:

                throw new NotSupportedException($"Unsupported {nameof(AmpliaRegNg.Api.PrepareCertificateIssuingFailures)}: {failure}");
        }
    }

    /// <summary>
    /// Sends the session State with the CSR in PEM form, then downloads the agreement bytes from
    /// the returned URL. The returned Hash pairs the digest algorithm, looked up by OID, with
    /// ToSignHash; the caller signs this hash and passes the signature to CompleteIssueAsync.
    /// </summary>
    public async Task<CertificateIssuingServiceGetAgreementResult> GetAgreementAsync(CertificateIssuingServiceIssueSession session, Melsano.Pki.Csr csr)
    {
        var ampliaRegRequest = new AmpliaRegNg.Api.Orders.PublicStartCertificateIssuingRequest
        {
            State = session.State,
            Csr = csr.GetPemEncoded()
        };

        var ampliaRegResult = await ampliaReg.StartCertificateIssuingAsync(ampliaRegRequest);

        var agreementContent = await httpClient.Value.GetByteArrayAsync(ampliaRegResult.Response.AgreementUrl);

        // The session is updated only after the download returns; if the download throws, the
        // session keeps its earlier State.
        session.State = ampliaRegResult.Response.State;

        return new CertificateIssuingServiceGetAgreementResult
        {
            Content = agreementContent,
            ContentType = "application/pdf",
            Hash = new Melsano.Pki.DigestAlgorithmAndValue(
                Melsano.Pki.DigestAlgorithm.GetInstanceByOid(ampliaRegResult.Response.DigestAlgorithm),
                ampliaRegResult.Response.ToSignHash)
        };
    }

    /// <summary>
    /// Expects the State that GetAgreementAsync stored; the result fills only Certificate, leaving
    /// Entity and PendingSignature null.
    /// </summary>
    public async Task<CertificateIssuingServiceCompleteIssueResult> CompleteIssueAsync(CertificateIssuingServiceIssueSession session, byte[] agreementSignature)
    {
        var ampliaRegRequest = new AmpliaRegNg.Api.Orders.CompleteCertificateIssuingRequest
        {
            State = session.State,
            Signature = agreementSignature
        };

        var ampliaRegResult = await ampliaReg.CompleteCertificateIssuingAsync(ampliaRegRequest);

        return new CertificateIssuingServiceCompleteIssueResult
        {
            Certificate = ampliaRegResult.CertificateContent
        };
    }

    /// <summary>
    /// Does nothing here: the key location is not sent to AmpliaReg.
    /// </summary>
    public Task SetKeyInfoAsync(CertificateIssuingServiceIssueSession session, Guid partitionId, Guid keyId)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Leaves CSR generation unchanged for this provider.
    /// </summary>
    public void CustomizeCsrGeneration(CertificateIssuingServiceIssueSession session, Melsano.Pki.CsrGenerator csrGen)
    {
    }
}
