/*
 * Holds a key type and size as a settable pair, built either empty or with both values.
 */
using Melsano.Amplia.Api;
using System;

namespace Melsano.Amplia.Site.KeyStores;

public class KeyInfo
{
    public KeyTypes Type { get; set; }
    public Int32 Size { get; set; }

    public KeyInfo()
    {
    }

    public KeyInfo(KeyTypes type, Int32 size)
    {
        this.Type = type;
        this.Size = size;
    }
}
