namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Pending is zero, so a new or unset order reads as Pending.
    /// </summary>
    public enum OrderStatus
    {
        Pending = 0,
        Locked = 1,
        Issued = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        Finished = Issued,
        Processing = Locked,
        WaitingProcess = Pending,
    }
}
