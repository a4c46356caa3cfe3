/*
 * Datavalid API versions, whose lowercase names v2, v3 and v5 are numbered 0, 1 and 2 by position.
 */
namespace Melsano.Signer.Site.Configuration;
public enum DatavalidApiVersions
{
    v2, v3, v5
}
