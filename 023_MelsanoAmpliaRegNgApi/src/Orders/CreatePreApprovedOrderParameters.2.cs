/*
 * Abstract base whose getter-only Format each pre-approved parameter subclass overrides to fix its
 * certificate format.
 */
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public abstract class CreatePreApprovedOrderParameters {
        public abstract CertificateFormats Format { get; }
    }
}
