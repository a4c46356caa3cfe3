/*
 * Combinable bit flags, e.g. Name | Email = 2 + 4 = 6.
 */
using System;

namespace Grant.Id.Api
{
    [Flags]
    public enum ProfileEditableInformations
    {
        None = 0,
        Username = 1 << 0,
        Name = 1 << 1,
        Email = 1 << 2,
        Phone = 1 << 3
    }
}
