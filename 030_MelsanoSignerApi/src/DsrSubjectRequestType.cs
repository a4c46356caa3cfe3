namespace Melsano.Signer.Api
{
    /// <summary>
    /// Tipo de direito que uma requisição DSR representa
    /// </summary>
    public enum DsrSubjectRequestType
    {
        /// <summary>
        /// Direito de acesso
        /// </summary>
        Access,
        /// <summary>
        /// Diretio de portabilidade
        /// </summary>
        Port,
        /// <summary>
        /// Direito de remoção
        /// </summary>
        Erasure
    }

}
