/*
 * Is the CAdES signing result, with no fields beyond the base response.
 */
using Melsano.Pki;

namespace Melsano.WebPKI.API.Models {
    public class SignCadesResponse : SignResponseBase {
    }
}
