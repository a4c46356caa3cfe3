/*
 * Defines an internal ArgumentException subtype that carries only a message.
 */
using System;

namespace Melsano.Pki {

    internal class InvalidSegmentsException : ArgumentException {
        /// <summary>
        /// Only the message is passed on, so ParamName stays null.
        /// </summary>
        public InvalidSegmentsException(string message) : base(message) { }
    }
}
