namespace Melsano.Signer.Api
{
    /// <summary>
    /// Enumerador que representa os estados em que uma requisição DSR pode estar
    /// </summary>
    public enum DsrRequestStatus
    {
        /// <summary>
        /// Requisição ainda não foi processada
        /// </summary>
        Pending,
        /// <summary>
        /// Requisição está sendo processada
        /// </summary>
        InProgress,
        /// <summary>
        /// Requisição foi concluída
        /// </summary>
        Completed,
        /// <summary>
        /// Requisição foi cancelada
        /// </summary>
        Cancelled
    }
}
