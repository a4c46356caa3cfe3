/*
 * Two biometric consent sources, each tagged with a two-letter Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

public enum BiometricConsentSourceTypes
{
    [Code("FA")]
    FlowAction,
    [Code("DB")]
    DocumentBatch
}
