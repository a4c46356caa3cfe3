namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Flavour determines which country the instance operates in
    /// </summary>
    public enum Flavours
    {
        /// <summary>
        /// Brazil
        /// </summary>
        Brazil = 1,
        /// <summary>
        /// Paraguay
        /// </summary>
        Paraguay = 2,
        /// <summary>
        /// Cabo Verde
        /// </summary>
        CaboVerde = 3,
    }
}
