/*
 * Root-level roles numbered 1 to 3; zero matches no member.
 */
namespace Melsano.Scanner.Api;

public enum RootRoles
{
    Owner = 1,
    Contributor = 2,
    Reader = 3
}
