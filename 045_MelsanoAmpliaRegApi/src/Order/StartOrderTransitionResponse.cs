/*
 * Reports whether the transition started and returns a SignatureToken.
 */
namespace Melsano.AmpliaReg.Api.Order
{
    public class StartOrderTransitionResponse
    {
        public bool Success { get; set; }
        public string SignatureToken { get; set; }
    }
}
