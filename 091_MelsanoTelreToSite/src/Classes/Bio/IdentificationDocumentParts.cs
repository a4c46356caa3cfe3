/*
 * Names document parts; Front is zero, so an unset value reads as Front.
 */
namespace Melsano.TelreTo.Site.Classes.Bio
{
    public enum IdentificationDocumentParts
    {
        Front = 0,
        Back = 1,
        FaceCrop = 2,
        File = 3
    }
}
