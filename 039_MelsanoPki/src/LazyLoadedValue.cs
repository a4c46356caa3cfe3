using System;

namespace Melsano.Pki {
    /// <summary>
    /// This struct allows to solve lazy loading of certificate and crl properties that makes crl and cert load, 
    /// which in turn will do the same thing causing a loop reader for member variables. Usually in .NET members are null;
    /// but this struct is not null;
    /// </summary>
    /// <typeparam name="T">The value type to lazy load</typeparam>
    internal struct LazyLoadedValue<T> {
        bool _IsLoaded;
        T _Value;

        /// <summary>
        /// Gets a boolean indicating if the value was initialized or not.
        /// </summary>
        public bool IsLoaded {
            get {
                return _IsLoaded;
            }
        }

        /// <summary>
        /// Gets the lazy loaded value.
        /// </summary>
        public T Value {
            get {
                // Reading an unset value throws instead of returning default, so callers must
                // check IsLoaded first. Because this is a struct, it must be held in a field, not
                // a copy, for the set to stick.
                if (!_IsLoaded) {
                    throw new Exception(t.A(1625919541) /* "Value is not loaded." */);
                }
                return _Value;
            }
            set {
                _Value = value;
                _IsLoaded = true;
            }
        }
    }

    /// <summary>
    /// This struct allows to solve lazy loading of certificate and crl properties that makes crl and cert load,
    /// which in turn will do the same thing causing a loop reader for member variables. Usually in .NET members are null;
    /// but this struct is not null;
    /// </summary>
    internal struct LazyLoadedValue {
        bool _IsLoaded;
        Object _Value;

        /// <summary>
        /// Gets the value from the Func, if the value was already constructed, then it avoids the recall of the function.
        /// </summary>
        /// <typeparam name="T">The value type to be loaded</typeparam>
        /// <param name="getDelegate">The function to load the value</param>
        /// <param name="throwsOnError">Whether errors of the function are rethrown instead of logged</param>
        /// <returns>The loaded value</returns>
        public T GetValue<T>(Func<T> getDelegate, bool throwsOnError = false) {
            // A failure is also marked as loaded, so with throwsOnError false a failing delegate
            // runs once and default(T) is returned from then on. With throwsOnError true it will
            // be retried on the next call.
            if (!_IsLoaded) {
                try {
                    _Value = getDelegate();
                } catch (Exception ex) {
                    if (!throwsOnError) {
                        Logger.Warning(ex, t.A(1625919717) /* "Lazy Load failed." */);
                        _Value = default(T);
                    } else {
                        throw;
                    }
                }
                _IsLoaded = true;
            }
            // The cast uses the T of this call. Calling again with a different T on the same
            // instance throws InvalidCastException.
            return (T)_Value;
        }
    }
}
