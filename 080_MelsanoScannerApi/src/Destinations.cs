/*
 * Three destination options, each with a one-letter Code and numbered from 1.
 */
using Melsano.DataAnnotations;

namespace Melsano.Scanner.Api;

public enum Destinations
{
    [Code("T")]
    Transfer = 1,
    [Code("D")]
    Destruction = 2,
    [Code("S")]
    Storage = 3
}
