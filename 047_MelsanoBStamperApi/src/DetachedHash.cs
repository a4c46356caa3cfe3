using System;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// A hash not embedded in content; BlockId is null when no block is linked.
    /// </summary>
    public class DetachedHash : HashModel
    {
        /// <summary>
        /// The Hash that corresponds to the Proof of Exitense
        /// </summary>
        public Guid? BlockId { get; set; }
    }
}
