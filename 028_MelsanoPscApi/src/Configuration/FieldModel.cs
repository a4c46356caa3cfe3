/*
 * Pairs a field's translated name with its format, as the base for configurable fields.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class FieldModel
    {
        public Translation Name { get; set; }

        public FieldFormat Format { get; set; }
    }
}
