/*
 * Extends the field model with three display flags: numeric keyboard, hidden input and whether it
 * is required.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class IssueSecretFieldModel : FieldModel
    {
        public bool PreferNumericKeyboard { get; set; }

        public bool ShouldBeHidden { get; set; }

        public bool IsRequired { get; set; }
    }
}
