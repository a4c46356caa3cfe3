/*
 * Reports only whether the remote signature has been completed.
 */
namespace Melsano.AmpliaReg.Api.Order
{
    public class RemoteSigStatusResponse
    {
        public bool Completed { get; set; }
    }
}
