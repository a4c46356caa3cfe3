namespace Melsano.Spa.Api
{

    /// <summary>
    /// Scope used to search for users
    /// </summary>
    public enum UserSearchScopes
    {
        /// <summary>
        /// Numbering starts at 1, so a default of 0 names no member.
        /// </summary>
        Global = 1,
        RootOnly = 2,
        None = 3
    }
}
