namespace Melsano.AmpliaRegNg.Api.Saf
{
    /// <summary>
    /// The SAF specific structure for updating occurrence information.
    /// </summary>
    public class SafUpdateTopRequest
    {
        /// <summary>
        /// New value for the occurrence's top identification status.
        /// </summary>
        public bool Top { get; set; }
    }
}
