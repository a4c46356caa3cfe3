/*
 * Member roles numbered 0 to 3; Admin is 0, so an unset role reads as Admin.
 */
namespace Melsano.Signer.Api
{
    public enum Roles
    {
        Admin = 0,
        Manager = 1,
        Basic = 2,
        Operator = 3
    }
}
