using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Produzida quando o PDF é protegido por senha.
    /// </summary>
    public class PasswordProtectedPdfException : Exception
    {
        /// <summary>
        /// Instancia um novo objeto PasswordProtectedPdfException.
        /// </summary>
        /// <param name="message">a mensagem de erro</param>
        /// <param name="innerException">a exceção que causou o erro ou última exceção da pilha</param>
        public PasswordProtectedPdfException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
