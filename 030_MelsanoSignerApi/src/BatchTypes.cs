namespace Melsano.Signer.Api
{
    /// <summary>
	/// Defines the several kind of batch processing jobs.  
    /// </summary>
    public enum BatchTypes
    {
        /// <summary>
        /// Generation of documents from template.
        /// </summary>
        Generation = 1,

        /// <summary>
        /// The system will sign all finalized documents.
        /// </summary>
        Signature = 2,

        /// <summary>
        /// Perform document electronic signature.
        /// </summary>
        ElectronicSignature = 3,

        /// <summary>
        /// Restoring removed documents.
        /// </summary>
        Restoration = 4
    }
}
