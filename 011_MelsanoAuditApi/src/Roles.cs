/*
 * Subscription-level roles numbered from 1, used to type the engine authorization, access and user
 * models.
 */
namespace Melsano.Audit.Api
{
    public enum Roles
    {
        Admin = 1,
        Manager = 2,
        Worker = 3,
        Monitor = 4
    }
}
