/*
 * Bit flags that combine, each with a Code, e.g. Microsoft | Google = 1 + 8 = 9; None is 0.
 */
using Grant.Id.Api.Attributes;
using System;

namespace Grant.Id.Api
{
    [Flags]
    public enum ExternalIdentityProviders
    {
        None = 0,
        [Code("M")] Microsoft = 1 << 0,
        [Code("F")] Facebook = 1 << 1,
        [Code("T")] Twitter = 1 << 2,
        [Code("G")] Google = 1 << 3,
        [Code("S")] Saml2 = 1 << 4,
        [Code("L")] Ldap = 1 << 5
    }
}
