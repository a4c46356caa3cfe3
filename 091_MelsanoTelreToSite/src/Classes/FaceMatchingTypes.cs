/*
 * Names the face matching modes: 2D-2D, 3D-2D or 3D-3D; zero is not a member.
 */
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes
{
    [SuppressMessage("Naming", "CA1707:Identifiers should not contain underscores", Justification = "<Pending>")]
    public enum FaceMatchingTypes
    {
        Match2d2d = 1,
        Match3d2d = 2,
        Match3d3d = 3
    }
}
