/*
 * Adds no members; every field comes from CompleteFastSignatureResponse.
 */
namespace Melsano.Signer.Api.Signature;

public class HsmFastSignatureResponse : CompleteFastSignatureResponse
{
}
