/*
 * Document query kinds, numbered 0 (Name) through 4 (Tag) by default.
 */
namespace Melsano.Signer.Api
{
    public enum DocumentQueryTypes
    {
        Name,
        Key,
        Id,
        CreatorName,
        Tag
    }
}
