/*
 * Four stamp sides numbered 1 to 4; ValidationStampConfig defaults to Right.
 */
namespace Melsano.Scanner.Api;

public enum ValidationStampPositions
{
    Left = 1,
    Top = 2,
    Right = 3,
    Bottom = 4
}
