/*
 * One fingerprint image: raw bytes, its Posicao and a format whose default 0 names nothing.
 */
namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class BiometriaDigital
    {
        public Posicao Posicao { get; set; }
        public FormatoBiometriaDigital Formato { get; set; }
        public byte[] Imagem { get; set; }
    }
}
