/*
 * Lists the recognised browsers; Unknown comes first, so it is 0 and the default value.
 */
namespace Melsano.WebPkiApp.Base.Models
{
    public enum Browsers
    {
        Unknown,
        Chrome,
        Firefox,
        Edge
    }
}
