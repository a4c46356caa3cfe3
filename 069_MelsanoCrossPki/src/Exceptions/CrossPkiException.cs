using System;

namespace Melsano.CrossPki.Exceptions
{
    /// <summary>
    /// Base of this library's errors (a key or certificate not found in the device stores, licence).
    /// </summary>
    public class CrossPkiException : Exception
    {
        public CrossPkiException(string message) : base(message)
        {
        }
    }
}
