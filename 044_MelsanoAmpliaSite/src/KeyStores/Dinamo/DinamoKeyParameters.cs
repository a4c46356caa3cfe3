/*
 * Describes a key held in the Dinamo key store by id, user id and public key bytes, with Type
 * fixed to Dinamo.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site;

namespace Melsano.Amplia.Site.KeyStores.Dinamo;

public class DinamoKeyParameters : KeyStoreParameters
{

	public override KeyStoreTypes Type => KeyStoreTypes.Dinamo;

	public string Id { get; set; }

	public string UserId { get; set; }

	public byte[] PublicKey { get; set; }

}
