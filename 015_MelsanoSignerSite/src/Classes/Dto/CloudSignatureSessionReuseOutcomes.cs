/*
 * Three outcomes of reusing a cloud signature session, numbered Reused 0, NotFound 1 and Expired
 * 2.
 */
namespace Melsano.Signer.Site.Classes.Dto;

public enum CloudSignatureSessionReuseOutcomes
{
    Reused, NotFound, Expired
}
