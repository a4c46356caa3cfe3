namespace Melsano.Signer.Api
{
    /// <summary>
    /// Represents the different prescriber type. they currently need doctor or pharmacist
    /// </summary>
    public enum PrescriptionSignerType
    {
        /// <summary>
        /// none selected
        /// </summary>
        None,

        /// <summary>
        /// doctor
        /// </summary>
        Doctor,

        /// <summary>
        /// pharmacist
        /// </summary>
        Pharmacist
    }
}
