/*
 * Quality-scored body part that also names its data format.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class BodyPartVerify: BodyPartQuality
    {
        public string Format { get; set; }
    }
}
