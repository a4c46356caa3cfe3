using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Melsano.Signer.Api;

/// <summary>
/// HSM service identifiers.
/// </summary>
public enum HsmServiceTypes {
	/// <summary>
	/// This HSM type uses the API Master Key Signature Authentication before performing the operation on the artifact.
	/// </summary>
	MasterDinamoPocket = 1,
	/// <summary>
	/// The HSM type uses the Interactive Flow before performing the operation on the artifact.
	/// </summary>
	DinamoPocket = 2,
	/// <summary>
	/// The HSM type performs the configured operation on the artifact.
	/// </summary>
	Amplia = 3,
}
