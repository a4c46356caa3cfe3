namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Success is false when the PIN was wrong or the key is locked.
    /// </summary>
    public class PinResult
    {
        /// <summary>
        /// Check Status for the lock details.
        /// </summary>
        public bool Success { get; set; }
        public PinStatus Status { get; set; }
    }

    /// <summary>
    /// Lock warnings reported by the key store.
    /// </summary>
    public class PinStatus
    {
        /// <summary>
        /// Indicates that the current PIN is correct but the component is locked, so one more incorrect attempt will lock it down entirely.
        /// </summary>
        public bool FinalTry { get; set; }

        /// <summary>
        /// Indicates that the component is locked entirely and can not be used until the Luna PED (or equivalent) performs a PIN reset.
        /// </summary>
        public bool CountLow { get; set; }
    }
}
