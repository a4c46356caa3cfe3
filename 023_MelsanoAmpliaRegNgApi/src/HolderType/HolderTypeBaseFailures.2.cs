/*
 * Single holder-type failure value, set to 1 so that 0 stays unnamed.
 */
namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public enum HolderTypeBaseFailures
    {
        ConflictingHolderType = 1,
    }
}
