/*
 * SQL Server error numbers: 2601 and 2627 mean duplicate keys, and 50000 means a user-raised
 * error.
 */
namespace Melsano.Spa.Api
{
    public enum SqlExceptionNumbers
    {
        DuplicateRow = 2601,

        DuplicateKey = 2627,

        UserDefined = 50000,
    }
}
