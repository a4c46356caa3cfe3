/*
 * Holds the PKCS#11 module list, domain and license for the current request in static fields, so
 * every caller and thread in the process reads and replaces the same values.
 */
using System.Collections.Generic;

namespace Melsano.WebPKI.API {
    public static class CurrentRequest {

        private static List<string> _pkcs11Modules;
        private static string _domain;
        private static object _license;

        public static List<string> Pkcs11Modules {
            get { return _pkcs11Modules; }
            set { _pkcs11Modules = value; }
        }

        public static string Domain {
            get { return _domain; }
            set { _domain = value; }
        }

        public static object License {
            get { return _license; }
            set { _license = value; }
        }
    }
}
