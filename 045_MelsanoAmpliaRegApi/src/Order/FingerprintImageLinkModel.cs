/*
 * Links one finger, given as a Fingers value, to its image URL.
 */
using Melsano.AmpliaReg.Api.OrderType;

namespace Melsano.AmpliaReg.Api.Order
{
    public class FingerprintImageLinkModel
    {
        public Fingers Finger { get; set; }

        public string Url { get; set; }
    }
}
