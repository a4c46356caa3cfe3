/*
 * Request model with one nullable flag for face identity verification; it is created by
 * reflection, which is why the uninstantiated-class warning is suppressed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Melsano.TelreTo.Site.Classes.Bio;

[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = Justifications.ModelClassInstantiatedUsingReflection)]
public class FaceIdentityVerificationRequestDto
{
	public bool? VerifyFaceIdentityExternally { get; set; }
}
