/*
 * Names two document kinds: government-issued photo ID and passport.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecDocumentTypes
    {
        GovernmentIssuedPhotoId = 1,
        Passport = 2,
    }
}
