/*
 * Enable or disable a holder type, numbered from one.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum HolderTypeActionTypes
    {
        Enable = 1,
        Disable = 2,
    }
}
