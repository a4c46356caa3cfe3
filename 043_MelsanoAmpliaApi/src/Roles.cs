/*
 * Five roles numbered 0 to 4; Admin is the default value.
 */
namespace Melsano.Amplia.Api
{
    public enum Roles
    {
        Admin = 0,
        Manager = 1,
        Worker = 2,
        Monitor = 3,
        RegistrationAgent = 4
    }
}
