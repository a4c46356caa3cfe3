
/*
 * Carries a settable index, a RuleUserDuplicateFields field and a string value.
 */
namespace Melsano.Signer.Site.Business.Util;

public class RuleUserDuplicate
{
    public int Index { get; set; }
    public RuleUserDuplicateFields Field { get; set; }
    public string? Value { get; set; }
}
