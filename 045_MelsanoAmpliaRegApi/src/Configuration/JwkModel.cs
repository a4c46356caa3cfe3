/*
 * One JSON Web Key as listed in ClientOidcConfig.Jwks; the property names mirror JWK members such
 * as kty, kid, x5t and x5c.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Configuration
{
    public class JwkModel
    {
        public string Kty { get; set; }

        public string Use { get; set; }

        public string Kid { get; set; }

        public string X5t { get; set; }

        public string N { get; set; }

        public string E { get; set; }

        public IList<string> X5c { get; set; }
    }
}
