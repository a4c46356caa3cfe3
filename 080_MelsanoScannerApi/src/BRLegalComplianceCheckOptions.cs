/*
 * Four compliance check levels, each tagged with a one-letter Code; numbering starts at 1, so zero
 * names no member.
 */
using Melsano.DataAnnotations;

namespace Melsano.Scanner.Api;

public enum BRLegalComplianceCheckOptions
{
    [Code("N")]
    Never = 1,
    [Code("O")]
    Optional = 2,
    [Code("S")]
    Suggested = 3,
    [Code("A")]
    Always = 4
}
