namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    /// <summary>
    /// Probabilidade and Similaridade are nullable, unlike Disponivel, so absent scores stay null.
    /// </summary>
    public class BiometriaFacial
    {
        /// <summary>
        /// Disponibilidade da biometria
        /// </summary>
        public bool Disponivel { get; set; }
        /// <summary>
        /// Probabilidade
        /// </summary>
        public Probabilidade? Probabilidade { get; set; }
        /// <summary>
        /// Similaridade entre a foto digital e fotografia oficial
        /// </summary>
        public float? Similaridade { get; set; }
    }
}
