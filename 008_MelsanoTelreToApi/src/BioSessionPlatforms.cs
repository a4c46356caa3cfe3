/*
 * Platforms a session ran on: Web is 1, WebAndroid 2, WebIos 3; 0 is undefined.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum BioSessionPlatforms
    {
        [CodeAttribute("WEB")]
        Web = 1,
        [CodeAttribute("WAND")]
        WebAndroid,
        [CodeAttribute("WIOS")]
        WebIos,
    }
}
