/*
 * Videoconference steps with Code strings, valued 1 to 4.
 */
using System;

namespace Melsano.AmpliaRegNg.Api
{
    public enum VideoConferenceActionSteps 
    {
        /// <summary>
        /// With the error flag set, any use of Agreement fails compilation, yet it still holds 1,
        /// so ImageCapture stays 2, Liveness 3 and Key 4.
        /// </summary>
        [Obsolete("The videoconference no longer has an agreement step. Use Key instead", true), Melsano.DataAnnotations.Code("AGREE")]
        Agreement = 1,

        [Melsano.DataAnnotations.Code("IMGC")]
        ImageCapture,
        [Melsano.DataAnnotations.Code("LIVEN")]
        Liveness,
        [Melsano.DataAnnotations.Code("KEY")]
        Key,
    }
}
