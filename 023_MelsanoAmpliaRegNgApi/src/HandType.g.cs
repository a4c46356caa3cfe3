namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Hand types
    /// </summary>
    public enum HandTypes
    {
        /// <summary>
        ///   Left hand
        /// </summary>
        Left = 1,
        /// <summary>
        ///   Right hand
        /// </summary>
        Right = 2,
    }
}
