/*
 * OTP purposes with Code strings, valued 1 to 3.
 */
using System;

namespace Melsano.AmpliaRegNg.Api
{
    public enum OtpPurposes
    {
        [Melsano.DataAnnotations.Code("VI")]
        VideoIdentification = 1,
        [Melsano.DataAnnotations.Code("VC")]
        Videoconference,
        /// <summary>
        /// Obsolete without the error flag, so any use compiles with only a warning; the member
        /// still holds 3.
        /// </summary>
        [Melsano.DataAnnotations.Code("VCI"), Obsolete("This should only be used for create correct notification," +
            " all other cases and checks shoud use Videoconference instead")]
        VideoconferenceInvite,
    }
}
