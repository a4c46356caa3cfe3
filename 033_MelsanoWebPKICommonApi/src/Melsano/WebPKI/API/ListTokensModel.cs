/*
 * Carries a list of PKCS #11 module strings for token listing.
 */
using System.Collections.Generic;

namespace Melsano.WebPKI.API
{
    public class ListTokensModel
    {
        public List<string> Pkcs11Modules { get; set; }
    }
}
