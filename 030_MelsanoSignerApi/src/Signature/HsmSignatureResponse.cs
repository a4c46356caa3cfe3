/*
 * Adds no members; every field comes from CompleteSignatureResponse.
 */
namespace Melsano.Signer.Api.Signature;

public class HsmSignatureResponse : CompleteSignatureResponse
{
}
