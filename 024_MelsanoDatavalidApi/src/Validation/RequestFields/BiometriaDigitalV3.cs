/*
 * Like BiometriaDigital but uses FormatoBiometriaDigitalV3, whose numbers differ; Base64 is a
 * byte[], which Newtonsoft writes as base64 text.
 */
namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class BiometriaDigitalV3
    {
        public Posicao Posicao { get; set; }
        public FormatoBiometriaDigitalV3 Formato { get; set; } // ISO, JPG, PNG, WSQ
        public byte[] Base64 { get; set; }
    }
}
