/*
 * Codes that Violation.CodeEnum matches by exact, case-sensitive name through Enum.TryParse. An
 * unlisted code name leaves CodeEnum null.
 */
namespace Melsano.Datavalid.Api
{
    public enum ViolationCode
    {
        GLOBAL0001,
        GLOBAL0002,
        GLOBAL0019,
        AUTH0001,
        AUTH0002,
        AUTH0003,
        AUTH0006,
        AUTH0008,
        AUTH0011,
        AUTH0012,
        AUTH0013,
        AUTH0014,
        AUTH0018,
        INPUT0022,
        INPUT0024,
        INPUT0025,
        INPUT0027,
        INPUT0005,
        VALIDATION0009,
        VALIDATION0010
    }
}
