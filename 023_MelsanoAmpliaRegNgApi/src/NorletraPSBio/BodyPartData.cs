/*
 * One captured body part: data bytes, its type, its status and image bytes.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class BodyPartData
    {
        public byte[] Data { get; set; }

        public BodyPartTypes BodyPart { get; set; }

        public BodyPartStatus Status { get; set; }

        public byte[] Img { get; set; }
    }
}
