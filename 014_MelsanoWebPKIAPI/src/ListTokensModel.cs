/*
 * Carries a list of strings under Pkcs11Modules, with no logic.
 */
using System.Collections.Generic;
namespace Melsano.WebPKI.API
{
    public class ListTokensModel
    {
        public List<string> Pkcs11Modules { get; set; }
    }

}
