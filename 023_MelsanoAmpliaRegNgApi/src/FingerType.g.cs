namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Finger types
    /// </summary>
    public enum FingerTypes
    {
        /// <summary>
        ///   Right thumb or left thumb
        /// </summary>
        Thumb = 1,
        /// <summary>
        ///   Right index finger or left index finger
        /// </summary>
        Index = 2,
        /// <summary>
        ///   Right middle finger or left middle finger
        /// </summary>
        Middle = 3,
        /// <summary>
        ///   Right ring finger or left ring finger
        /// </summary>
        Ring = 4,
        /// <summary>
        ///   Right little finger or left little finger
        /// </summary>
        Little = 5,
    }
}
