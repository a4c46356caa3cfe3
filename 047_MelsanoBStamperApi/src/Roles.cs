namespace Melsano.BStamper.Api
{
    public enum Roles
    {
        /// <summary>
        /// Owner is 1, Contributor 2 and Reader 3, with no 0 member.
        /// </summary>
        Owner = 1,
        Contributor,
        Reader
    }

    //Same enum as above, just renamed for clarity
    public enum RootRoles
    {
        /// <summary>
        /// Must keep the same numbers as Roles, since the two sets share meaning.
        /// </summary>
        Owner = 1,
        Contributor,
        Reader
    }
}
