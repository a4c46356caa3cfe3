using System;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// A hashed certificate; the hash fields come from HashModel via HashContent.
    /// </summary>
    public class Certificate : HashContent
    {
        /// <summary>
        /// The entit for which the certificate was issued.
        /// </summary>
        public String SubjectName { get; set; }
    }
}
