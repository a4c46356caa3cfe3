namespace Melsano.PgccService
{
    /// <summary>Types of users on a consent operation</summary>
    public enum UserTypes
    {
        /// <summary>Direct consent, without an anuente</summary>
        Direct = 1,

        /// <summary>Indirect consent, with a anuente (financial institution)</summary>
        Indirect
    }
}
