namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// Older fingerprint entry, with the image in Imagem. Posicao is not nullable, so an unset
    /// value sends PolegarDireito.
    /// </summary>
    public class BiometriaDigital
    {
        /// <summary>
        /// Posição do dedo
        /// </summary>
        public Posicao Posicao { get; set; }
        /// <summary>
        /// JPG/PNG/WSQ/PDF 
        /// </summary>
        public FormatoBiometriaDigital Formato { get; set; }
        /// <summary>
        /// Imagem da digital codificada em base64
        /// </summary>
        public byte[] Imagem { get; set; }
    }

    /// <summary>
    /// V3 entry. The image field is named Base64, and the format enum adds ISO.
    /// </summary>
    public class BiometriaDigitalV3
    {

        /// <summary>
        /// Posição do dedo
        /// </summary>
        public Posicao Posicao { get; set; }

        /// <summary>
        /// Formatos permitidos para as biometrias digitais ISO, JPG, PNG, WSQ e PDF
        /// </summary>
        public FormatoBiometriaDigitalV3 Formato { get; set; }

        /// <summary>
        /// Imagem da digital codificada em base64
        /// </summary>
        public byte[] Base64 { get; set; }
    }
}
