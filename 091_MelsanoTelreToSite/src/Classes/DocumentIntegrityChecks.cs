/*
 * Bit flags of document integrity checks; new checks need unused powers of two.
 */
using System;

namespace Melsano.TelreTo.Site.Classes
{
    [Flags]
    public enum DocumentIntegrityChecks
    {
        None = 0,
        SignedFileBlobExists = 1,
    }
}
