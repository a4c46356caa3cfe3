/*
 * A match result for each Documento field sent; only Numero also carries a nullable float
 * similarity.
 */
namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class Documento
    {
        public bool? Tipo { get; set; }
        public bool? Numero { get; set; }
        public float? NumeroSimilaridade { get; set; }
        public bool? OrgaoExpedidor { get; set; }
        public bool? UfExpedidor { get; set; }
    }
}
