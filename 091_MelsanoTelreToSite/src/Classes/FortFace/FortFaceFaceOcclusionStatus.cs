/*
 * Outcome of the occlusion check, Done or Error; Done is zero, so an unset value reads as Done.
 */
using Melsano.TelreTo.Api;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes.FortFace
{
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
    [FortFaceServerEnum]
    public enum FortFaceFaceOcclusionStatus
    {
        Done = 0,
        Error = 1
    }
}
