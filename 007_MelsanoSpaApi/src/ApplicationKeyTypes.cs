using Melsano.DataAnnotations;

namespace Melsano.Spa.Api
{
    /// <summary>
    /// The stored code strings and the numbers both identify a key type, so neither should change.
    /// </summary>
    public enum ApplicationKeyTypes
    {
        [CodeAttribute("API")]
        ApiKey = 1,

        [CodeAttribute("PK")]
        PublicKey = 2,

        // Other names the engine uses for the same two kinds: a secret (API) key and a certificate (public) key.
        Api = ApiKey,
        Secret = ApiKey,
        JwtBearer = PublicKey,
    }
}
