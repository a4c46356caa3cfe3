/*
 * Entity kinds tagged with three-letter Codes and numbered 1 to 4.
 */
using Melsano.DataAnnotations;

namespace Melsano.Scanner.Api;

public enum EntityTypes
{
    [Code("SUB")]
    Subscription = 1,
    [Code("USR")]
    User = 2,
    [Code("APP")]
    Application = 3,
    [Code("INV")]
    Invite = 4
}
