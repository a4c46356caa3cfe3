/*
 * Payload naming, by Number, the order whose pre-validation completed.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PreValidationCompletedModel
    {
        public string Number { get; set; }
    }
}
