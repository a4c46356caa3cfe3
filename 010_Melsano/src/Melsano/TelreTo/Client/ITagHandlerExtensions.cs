using System;
using System.Collections.Specialized;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Extension methods for <see cref="ITagHandler{T}"/>.
    /// </summary>
    public static class ITagHandlerExtensions
    {
        /// <summary>
        /// Keys are compared case-insensitively, so "Foo" and "foo" refer to the same tag.
        /// </summary>
        private static NameValueCollection toNameValueCollection(string key, string value) {
            return new NameValueCollection(StringComparer.OrdinalIgnoreCase) { { key, value } };
        }
        /// <summary>
        /// Defines a single tag to be sent in the request in <paramref name="service"/>.
        /// Calling this method with different arguments will set the tags for different calls.
        /// Passing <c>null</c> unsets the tag in <paramref name="service"/>.
        ///
        /// On any given call, tags defined in this way are considered in addition to tags defined
        /// in <see cref="TelreToOptions.StandardRequestTags"/>. In case of conflicts, this method
        /// has precedence. The tags are considered only for the next call, and are cleared after determined
        /// for that call.
        /// 
        /// To specify multiple simultaneous tags, call <see cref="ITagHandlerExtensions.WithTags(ITagHandler, NameValueCollection)"/>.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="key">The tag key.</param>
        /// <param name="value">The tag value.</param>
        /// <returns><paramref name="service"/></returns>
        public static T WithTag<T>(this ITagHandler<T> service, string key, string value)
        {
            // Delegates to WithTags, and the single tag follows the same override and clear rules.
            return service.WithTags(toNameValueCollection(key, value));
        }
    }
}
