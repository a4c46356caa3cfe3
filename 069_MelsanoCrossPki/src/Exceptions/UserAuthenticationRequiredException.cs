/*
 * Exception with no message, derived directly from Exception; internally constructed only.
 */
using System;
namespace Melsano.CrossPki.Exceptions
{
    public class UserAuthenticationRequiredException : Exception
    {
        internal UserAuthenticationRequiredException()
        {
        }
    }
}
