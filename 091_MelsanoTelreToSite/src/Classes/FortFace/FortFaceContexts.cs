/*
 * Contexts a FortFace session runs in, SDK or back office, each with a Code string.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.TelreTo.Site.Classes.FortFace
{
    public enum FortFaceContexts
    {
        [Code("SDK")]
        Sdk = 0,
        [Code("BOF")]
        BackOffice = 1
    }
}
