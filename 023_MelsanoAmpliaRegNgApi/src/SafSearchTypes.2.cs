/*
 * Search modes valued 0 to 2; Query is the default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SafSearchTypes
    {
        Query,
        Top,
        OrderData
    }
}
