/*
 * Bit flags naming the kinds of blacklist restriction, which combine bitwise.
 */
using System;

namespace Melsano.WebPki.CommonApi
{

    [Flags]
    public enum BlacklistTypes
    {
        TelreTo = 1,
        ForceRequireLicense = 2,
        WebpkiForbidden = 4
    }
}
