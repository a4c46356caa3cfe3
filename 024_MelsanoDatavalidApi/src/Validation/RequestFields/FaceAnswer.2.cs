/*
 * Face image with a format and a description; Base64 is a byte[], which Newtonsoft writes as
 * base64 text.
 */
namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class FaceAnswer
    {
        public string Description { get; set; }            

        public FaceAnswerFormats Formato { get; set; }

        public byte[] Base64 { get; set; }
    }
}
