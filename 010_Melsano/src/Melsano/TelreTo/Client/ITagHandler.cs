using System.Collections.Specialized;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Defines a service that can produce a copy of itself carrying the given tags.
    /// </summary>
    public interface ITagHandler<T>
    {
        /// <summary>
        /// Returns a service carrying the given tags, leaving the instance it is called on as it
        /// was.
        /// </summary>
        T WithTags(NameValueCollection tags);
    }
}
