using Melsano.Datavalid.Api;

namespace Melsano.Signer.Site.Classes
{
    public static partial class Constants
    {
        /// <summary>
        /// Selfie validation at Datavalid: the image types it takes (PNG as PNG, the others as JPG) and the face match
        /// probabilities that allow signing (high and above; written from DatavalidValidationService).
        /// </summary>
        public static class Selfie
        {
            public static readonly string[] AcceptableSelfieMimeTypes = ["image/jpeg", "image/png"];

            public static readonly Probabilidade[] ThresholdToSign = [Probabilidade.Alta, Probabilidade.Altissima, Probabilidade.Conclusiva];
        }
    }
}
