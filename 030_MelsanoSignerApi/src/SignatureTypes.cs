using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// None is zero and has its own code, so default(SignatureTypes) is None.
    /// </summary>
    public enum SignatureTypes
    {
        [Code("NONE")]
        None,

        [Code("SIMP")]
        Simple,

        [Code("ADV")]
        Advanced,

        [Code("QFD")]
        Qualified,
    }
}
