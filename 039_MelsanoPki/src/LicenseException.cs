using System;

namespace Melsano.Pki {

    /// <summary>
    /// Exception indicating errors related to the MelsanoPKI license.
    /// </summary>
    public class LicenseException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseException"/> class.
        /// </summary>
        public LicenseException()
            : base() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LicenseException(string message)
            : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LicenseException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
