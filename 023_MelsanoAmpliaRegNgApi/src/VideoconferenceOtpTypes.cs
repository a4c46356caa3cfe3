/*
 * Names the channels for a videoconference code, with None as default.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum VideoconferenceOtpTypes
    {
        None = 0,
        Sms = 1,
        Email = 2
    }
}
