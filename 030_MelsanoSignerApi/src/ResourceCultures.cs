/*
 * Supported resource cultures as two-letter language names, numbered 0 to 2.
 */
using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    public enum ResourceCultures
    {
        pt,
        en,
        es
    }
}
