using System;
using System.Threading;

namespace Melsano.Xam.Biometrics
{
    /// <summary>
    /// Cross plug-in entry of the device authentication. The platform host hands its implementation in
    /// through Current; there is none off-device.
    /// </summary>
    public static class CrossBiometrics
    {
        static Lazy<IBiometrics> implementation = new Lazy<IBiometrics>(() => null, LazyThreadSafetyMode.PublicationOnly);

        public static IBiometrics Current
        {
            get
            {
                var ret = implementation.Value;
                if (ret == null)
                {
                    throw new NotImplementedException("This functionality is not implemented in the portable version of this assembly. The platform-specific implementation must be handed in by the host.");
                }
                return ret;
            }
            set
            {
                implementation = new Lazy<IBiometrics>(() => value);
            }
        }
    }
}
