/*
 * Lets callers open a signature with SignatureParameters by turning them into
 * SignatureValidationOptions that carry only the trust arbitrator and the revocation-unknown flag.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using System.IO;
using System.Threading.Tasks;
namespace Melsano.TelreTo.Site.Services.RemoteSignature;

public static class SignatureServiceServiceExtensions {
    public static Task<OpenSignatureResult> OpenAsync(this ISignatureService service, Stream stream, SignatureParameters parameters) {
        return service.OpenAsync(stream, getSignatureValidationOptions(parameters));
    }
    /// <summary>
    /// Same conversion, but also passes a second data stream through to the service.
    /// </summary>
    public static Task<OpenSignatureResult> OpenAsync(this ISignatureService service, Stream stream, Stream dataFileStream, SignatureParameters parameters) {
        return service.OpenAsync(stream, dataFileStream, getSignatureValidationOptions(parameters));
    }

    private static SignatureValidationOptions getSignatureValidationOptions(SignatureParameters parameters) {
        // parameters.Options must be non-null or this throws; every other validation option keeps
        // its default: null policies, no signature limit, and an untrusted signing time.
        return new SignatureValidationOptions(parameters.TrustArbitrator) { IgnoreRevocationStatusUnknown = parameters.Options.IgnoreRevocationStatusUnknown };
    }
}
