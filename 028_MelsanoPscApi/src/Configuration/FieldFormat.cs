/*
 * Describes an input field's pattern, mask and character limit; nothing here enforces them.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class FieldFormat
    {
        public string Pattern { get; set; }
        public string Mask { get; set; }
        public int MaxCharacters { get; set; }
    }
}
