/*
 * One JSON Web Key with its standard fields: key type, use, key id, X.509 thumbprint, RSA modulus
 * and exponent, and X.509 certificate chain.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api.Configuration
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
