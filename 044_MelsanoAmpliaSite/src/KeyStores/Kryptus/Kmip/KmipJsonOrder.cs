/*
 * Orders four KMIP JSON item fields by zero-based position, with the tag first and the value last.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

public enum KmipJsonOrder
{
    Tag = 0,
    Name = 1,
    Type = 2,
    Value = 3
}
