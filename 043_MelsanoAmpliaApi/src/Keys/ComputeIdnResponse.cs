namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Echoes the input CPF alongside the computed IDN.
    /// </summary>
    public class ComputeIdnResponse
    {
        /// <summary>
        /// The CPF passed through the input.
        /// </summary>
        public string Cpf { get; set; }

        /// <summary>
        /// The calculated IDN.
        /// </summary>
        public string Idn { get; set; }
    }
}
