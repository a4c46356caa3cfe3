/*
 * Exception that carries an optional PDF/A policy failure code along with the message and an inner
 * exception; Failure may be null.
 */
namespace Melsano.TelreTo.Site.Classes;

public class PdfAPolicyException : Exception
{
    private PdfAPolicyFailures? _failure;

    public PdfAPolicyException(PdfAPolicyFailures? failure, string message, Exception innerException = null) : base(message, innerException) {
        this._failure = failure;
    }

    public PdfAPolicyFailures? Failure => _failure;
}
