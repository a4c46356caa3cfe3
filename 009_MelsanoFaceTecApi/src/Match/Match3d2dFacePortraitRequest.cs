/*
 * Pairs one image with an ExternalDatabaseRefID and a minimum match level; it has no user agent
 * field.
 */
namespace Melsano.FaceTec.Api.Match
{
    public class Match3d2dFacePortraitRequest
    {
        public string Image { get; set; }
        public string ExternalDatabaseRefID { get; set; }
        public int MinMatchLevel { get; set; }
    }
}
