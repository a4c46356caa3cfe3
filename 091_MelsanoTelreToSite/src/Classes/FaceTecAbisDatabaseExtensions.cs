/*
 * Describes each FaceTec ABIS database type: whether enrollment or search uses 3D data, and which
 * server route segment addresses it. Is3d picks between the two predicates according to the
 * operation.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceTecAbisDatabaseExtensions 
{
    /// <summary>
    /// Both 3D-subject databases enroll in 3D; Subject2d2dFaceDb and any other type return false.
    /// </summary>
    public static bool IsEnroll3d(this FaceTecAbisDatabaseTypes type) {
        return type switch {
            FaceTecAbisDatabaseTypes.Subject3d3dFaceDb => true,
            FaceTecAbisDatabaseTypes.Subject3d2dFaceDb => true,
            _ => false
        };
    }

    /// <summary>
    /// Only the 3D-3D database searches in 3D. For example, Subject3d2dFaceDb enrolls in 3D but
    /// searches in 2D.
    /// </summary>
    public static bool IsSearch3d(this FaceTecAbisDatabaseTypes type) {
        return type switch {
            FaceTecAbisDatabaseTypes.Subject3d3dFaceDb => true,
            _ => false
        };
    }

    /// <summary>
    /// Operations other than Search and Enroll throw rather than defaulting to 2D.
    /// </summary>
    public static bool Is3d(this FaceTecAbisDatabaseTypes type, FaceTecAbisDatabaseOperations operation) {
        return operation switch {
            FaceTecAbisDatabaseOperations.Search => type.IsSearch3d(),
            FaceTecAbisDatabaseOperations.Enroll => type.IsEnroll3d(),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Each known type has its own route segment; an unknown type throws instead of yielding a
    /// route.
    /// </summary>
    public static string ServerRoute(this FaceTecAbisDatabaseTypes type) {
        return type switch {
            FaceTecAbisDatabaseTypes.Subject3d3dFaceDb => "3d-db",
            FaceTecAbisDatabaseTypes.Subject3d2dFaceDb => "3d-2d-face-portrait-db",
            FaceTecAbisDatabaseTypes.Subject2d2dFaceDb => "2d-2d-face-portrait-db",
            _ => throw new NotImplementedException()
        };
    }
}
