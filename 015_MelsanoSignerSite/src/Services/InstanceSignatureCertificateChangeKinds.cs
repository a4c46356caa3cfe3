/*
 * Kinds of change to the instance signature certificate; Replaced is 0, so it is the default
 * value.
 */
namespace Melsano.Signer.Site.Services;

public enum InstanceSignatureCertificateChangeKinds
{
    Replaced = 0,
    Reactivated = 1,
    Removed = 2,
    ModeChanged = 3
}
