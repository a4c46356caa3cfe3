namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models
{
    /// <summary>
    /// Transaction status values the provider sends in <see cref="UpdateTransactionRequest.Status"/>.
    /// </summary>
    public static class StatusCodes
    {
        public const int Success = 200;
    }
}
