using System;

namespace Melsano.Cloudhub.ClientCore
{
    /// <summary>
    /// Extensions to the <see cref="CloudhubOptions"/> class.
    /// </summary>
    [Obsolete]
    public static class CloudhubOptionsExtensions
    {
        /// <summary>
        /// Return <see cref="true"/> if the options have an endpoint and API key set.
        /// </summary>
        /// <param name="options">The <see cref="CloudhubOptions"/> on which to operate.</param>
        /// <returns>
        /// Return <see cref="true"/> if the options have an endpoint and API key set.
        /// </returns>
        [Obsolete]
        public static bool IsConfigured(this CloudhubOptions options)
        {
            // Empty strings count as unset, the same as null; a null options instance is not
            // checked and fails on member access.
            return !string.IsNullOrEmpty(options.Endpoint) &&
                   !string.IsNullOrEmpty(options.ApiKey);
        }

        /// <summary>
        /// Return <see cref="true"/> if <see cref="CloudhubOptions.IsConfigured"/> returns <see cref="true"/>
        /// and the <see cref="CloudhubOptions.Disabled"/> flag is not set.
        /// </summary>
        /// <param name="options">The <see cref="CloudhubOptions"/> on which to operate.</param>
        /// <returns>
        /// Return <see cref="true"/> if <see cref="CloudhubOptions.IsConfigured"/> returns <see cref="true"/>
        /// and the <see cref="CloudhubOptions.Disabled"/> flag is not set.
        /// </returns>
        [Obsolete]
        public static bool IsEnabled(this CloudhubOptions options)
        {
            // Repeats the IsConfigured checks inline rather than calling it, so both methods must
            // be kept in step if the required settings change.
            return !options.Disabled &&
                   !string.IsNullOrEmpty(options.Endpoint) &&
                   !string.IsNullOrEmpty(options.ApiKey);
        }
    }
}
