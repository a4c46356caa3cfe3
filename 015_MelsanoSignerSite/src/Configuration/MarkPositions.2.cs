/*
 * Four mark positions; Top is 0, so an unset value reads as Top.
 */
namespace Melsano.Signer.Site.Configuration
{
    public enum MarkPositions
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
