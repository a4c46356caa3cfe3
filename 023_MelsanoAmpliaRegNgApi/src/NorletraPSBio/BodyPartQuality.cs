/*
 * Body part data extended with an integer quality score.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class BodyPartQuality: BodyPartData
    {
        public int Quality { get; set; }
    }
}
