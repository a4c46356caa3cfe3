using Melsano.TelreTo.Api;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Exception to be thrown when two applications try to access a same resource from the same tenant.
    /// </summary>
    [SuppressMessage("Usage", "CA2229:Implementations of serializable objects should include specific constructors", Justification = "<Pending>")]
    [SuppressMessage("Design", "CA1032:Implement standard exception constructors", Justification = "<Pending>")]
    [SuppressMessage("Usage", "CA2240:Implement ISerializable correctly", Justification = "<Pending>")]
    [Serializable]
    public class ConcurrentEntityResourceAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentEntityResourceAccessException"/> class.
        /// </summary>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="inner">The inner exception.</param>
        public ConcurrentEntityResourceAccessException(Guid entityId, Exception inner = null) : base($"Concurrent access to entity resource detected: {entityId}", inner)
        {
        }
    }
}
