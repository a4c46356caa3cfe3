namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    /// <summary>
    /// Document result. Numero is an exact-match flag and NumeroSimilaridade gives the 0 to 1
    /// closeness of the same number.
    /// </summary>
    public class Documento
    {
        /// <summary>
        /// Tipo
        /// </summary>
        public bool? Tipo { get; set; }
        /// <summary>
        /// Numero
        /// </summary>
        public bool? Numero { get; set; }
        /// <summary>
        /// NumeroSimilaridade
        /// </summary>
        public float? NumeroSimilaridade { get; set; }
        /// <summary>
        /// OrgaoExpedidor
        /// </summary>
        public bool? OrgaoExpedidor { get; set; }
        /// <summary>
        /// UfExpedidor
        /// </summary>
        public bool? UfExpedidor { get; set; }
    }
}
