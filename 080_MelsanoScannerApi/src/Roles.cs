/*
 * Subscription roles numbered 1 to 4; the enum default 0 matches no member.
 */
namespace Melsano.Scanner.Api;

public enum Roles
{
    Admin = 1,
    Manager = 2,
    Worker = 3,
    Monitor = 4
}
