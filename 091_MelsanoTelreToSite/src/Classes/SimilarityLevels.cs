/*
 * Ordered similarity levels from None as 1 up to VeryHigh as 5.
 */
namespace Melsano.TelreTo.Site.Classes;

public enum SimilarityLevels {
    None = 1,
    Low,
    Medium,
    High,
    VeryHigh,
}
