/*
 * Contract for objects that expose X.509 extensions: sets of critical and non-critical OIDs, and
 * an extension's octet-string value looked up by OID.
 */
using System;

namespace BC.X509 {

internal interface IX509Extension {
    BC.Utilities.Collections.ISet GetCriticalExtensionOids();
    BC.Utilities.Collections.ISet GetNonCriticalExtensionOids();
    [Obsolete("Use version taking a DerObjectIdentifier instead")]
    BC.Asn1.Asn1OctetString GetExtensionValue(string oid);
    BC.Asn1.Asn1OctetString GetExtensionValue(BC.Asn1.DerObjectIdentifier oid);
}
}
