/*
 * Each member's value equals the number in its name: 0, 90, 180 or 270.
 */
namespace Melsano.Scanner.Api;

public enum ValidationStampRotations
{
    D0 = 0,
    D90 = 90,
    D180 = 180,
    D270 = 270
}
