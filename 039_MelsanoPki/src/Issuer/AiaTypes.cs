/*
 * Access kinds that EncodeAuthorityInfoAccess maps to one access-method OID each.
 */
namespace Melsano.Pki.Issuer
{
	internal enum AiaTypes
	{
		CAIssuer,
		Ocsp,
	}
}
