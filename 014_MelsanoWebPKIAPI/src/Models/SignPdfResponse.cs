/*
 * Adds the page count to the base signing result.
 */
using Melsano.Pki;

namespace Melsano.WebPKI.API.Models {
    public class SignPdfResponse : SignResponseBase {
        public int PagesCount { get; set; }
    }
}
