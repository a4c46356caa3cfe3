/*
 * Signature operations: a two-step remote signing flow in which PrepareAsync returns parameters
 * and state, and CompleteAsync takes that state plus the signature bytes and writes the result to
 * a stream. The service also extends archival signatures, opens signatures for validation and
 * extracts encapsulated content.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Melsano.Pki;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Services.RemoteSignature;

public interface ISignatureService
{
    /// <summary>
    /// These flags report whether an implementation supports the data-file OpenAsync overload and
    /// ExtractEncapsulatedContent.
    /// </summary>
    bool CanOpenDataFile { get; }
    bool CanExtractEncapsulatedContent { get; }

    Task<RemoteSignatureParametersAndState> PrepareAsync(SignatureParameters parameters, CancellationToken ct);

    Task CompleteAsync(SignatureParameters parameters, string state, byte[] signature, Stream outStream);

    Task<ExtendArchivalSignatureResult> ExtendArchivalAsync(SignatureSubject subject, SubscriptionTrustArbitrator trustArbitrator, int minDaysToExtend);

    Task<OpenSignatureResult> OpenAsync(Stream stream, SignatureValidationOptions validationOptions);

    Task<OpenSignatureResult> OpenAsync(Stream stream, Stream dataFileStream, SignatureValidationOptions validationOptions);

    /// <summary>
    /// Validates against supplied digests of the data instead of the data itself.
    /// </summary>
    Task<OpenSignatureResult> OpenAsync(Stream stream, IEnumerable<DigestAlgorithmAndValue> dataHashes, SignatureValidationOptions validationOptions);

    void ExtractEncapsulatedContent(Stream stream, Stream outStream);
}
