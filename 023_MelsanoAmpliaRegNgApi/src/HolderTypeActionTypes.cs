namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Starts at 1, so the default value 0 names no action.
    /// </summary>
    public enum HolderTypeActionTypes
    {
        Enable = 1,
        Disable = 2,
        // Members the site (006) uses.
        Activate = 3,
        Deactivate = 4,
    }
}
