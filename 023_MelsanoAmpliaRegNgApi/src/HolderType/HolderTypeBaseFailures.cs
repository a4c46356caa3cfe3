namespace Melsano.AmpliaRegNg.Api.HolderType
{
    /// <summary>
    /// There is only one failure, numbered 1; 0 names none.
    /// </summary>
    public enum HolderTypeBaseFailures
    {
        ConflictingHolderType = 1,
        // Members the site (006) uses.
        HolderTypeConflict = 2,
    }
}
