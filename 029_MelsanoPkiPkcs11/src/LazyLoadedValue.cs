using System;
using System.Numerics;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// A struct for lazy-loading values.
    /// </summary>
    internal struct LazyLoadedValue
    {
        /// <summary>
        /// Indicates if the value is already loaded.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// The value contained in this instance.
        /// </summary>
        private object value;

        /// <summary>
        /// Loads the value using a delegate function.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in this instance.</typeparam>
        /// <param name="loader">The function that will load the value if not already loaded.</param>
        /// <param name="throwExceptions">If true, exceptions will be thrown when generated;
        /// otherwise, exceptions are silently swallowed and the result will be the default value
        /// for the given type.</param>
        /// <returns>The loaded value.</returns>
        public T GetValue<T>(Func<T> loader, bool throwExceptions = false)
        {
            // After the first call the loader never runs again until Reset, even if it failed.
            if (!isLoaded)
            {
                try
                {
                    value = loader.Invoke();
                }
                catch (Exception ex)
                {
                    // When exceptions are swallowed, a failed load is stored as default(T) and
                    // also counts as loaded.
                    if (!throwExceptions)
                    {
                        Logger.Warning(ex, "An exception has occurred while lazy-loading a value, considering as null");
                        value = default(T);
                    }
                    else
                    {
                        // When rethrowing, isLoaded stays false, so the next call runs the loader
                        // again.
                        throw;
                    }
                }
                // Marks the value as loaded only after the loader returned or its failure was
                // swallowed.
                isLoaded = true;
            }
            // The cast fails if callers use different types for T on the same instance.
            return (T)value;
        }

        /// <summary>
        /// Resets the value.
        /// </summary>
        public void Reset()
        {
            // Only the flag is cleared; the old value stays stored until the next load replaces
            // it.
            isLoaded = false;
        }
    }
}
