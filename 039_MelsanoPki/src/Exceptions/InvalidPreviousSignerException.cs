/*
 * Exception with only a parameterless constructor, so it carries the default message.
 */
using System;

namespace Melsano.Pki.Exceptions
{
    public class InvalidPreviousSignerException : Exception
    {
        public InvalidPreviousSignerException() : base() { }
    }
}
