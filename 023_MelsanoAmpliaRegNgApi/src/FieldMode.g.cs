namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    ///   Describes all possible field modes.
    /// </summary>
    public enum FieldModes
    {
        /// <summary>
        ///   The field is not available for this instance
        /// </summary>
        Disabled = 1,
        /// <summary>
        ///   The field may or may not be provided
        /// </summary>
        Optional = 2,
        /// <summary>
        ///   The field is mandatory
        /// </summary>
        Required = 3,
    }
}
