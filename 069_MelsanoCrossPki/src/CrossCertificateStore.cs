using System;
using System.Threading;
using Melsano.CrossPki.Abstractions;
using Melsano.CrossPki.Exceptions;

namespace Melsano.CrossPki
{
    /// <summary>
    /// Cross plug-in entry of the certificate store. The Android build makes its own implementation
    /// (CrossCertificateStoreImplementation); elsewhere the platform host hands one in through Current.
    /// </summary>
    public static class CrossCertificateStore
    {
        static Lazy<ICrossCertificateStore> implementation = new Lazy<ICrossCertificateStore>(() => CreateCrossCertificateStore(), LazyThreadSafetyMode.PublicationOnly);

        static DateTime? userAuthenticatedAt;

        public static ICrossCertificateStore Current
        {
            get
            {
                var ret = implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
            set
            {
                implementation = new Lazy<ICrossCertificateStore>(() => value);
            }
        }

        /// <summary>
        /// Marks the user as just authenticated: keys may be used until CrossPkiConfig.UserAuthenticationTimeout passes.
        /// </summary>
        public static void SetUserAuthenticated()
        {
            userAuthenticatedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Throws UserAuthenticationRequiredException unless the user authenticated within the timeout.
        /// </summary>
        internal static void CheckUserAuthentication()
        {
            if (userAuthenticatedAt == null || DateTime.UtcNow - userAuthenticatedAt.Value > CrossPkiConfig.UserAuthenticationTimeout)
            {
                throw new UserAuthenticationRequiredException();
            }
        }

        static ICrossCertificateStore CreateCrossCertificateStore()
        {
#if __ANDROID__
            return new CrossCertificateStoreImplementation();
#else
            return null;
#endif
        }

        internal static Exception NotImplementedInReferenceAssembly() =>
            new NotImplementedException("This functionality is not implemented in the portable version of this assembly. The platform-specific implementation must be referenced or handed in by the host.");
    }
}
