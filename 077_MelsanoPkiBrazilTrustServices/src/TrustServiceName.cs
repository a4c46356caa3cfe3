/*
 * Wraps a service name so that equality, hashing and == all ignore case, and strings convert to it
 * implicitly. This lets built-in and configured names match whatever their case.
 */
using System;
using System.Runtime.CompilerServices;

namespace Melsano.Pki.BrazilTrustServices {
	public class TrustServiceName {
		public string Name { get; }

		public TrustServiceName(string name) {
			// A null name is refused here, so Name is never null; the implicit string conversion
			// goes through this check too.
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}

		public override string ToString() {
			return Name;
		}

		public override bool Equals(object obj) {
			return Equals(obj as TrustServiceName);
		}

		public bool Equals(TrustServiceName other) {
			// A null other yields false, since Name never equals a null string.
			return Name.Equals(other?.Name, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode() {
			// Hashes the lowered name so that "govbr" and "GovBR" hash alike, as case-insensitive
			// Equals requires.
			return Name.ToLower().GetHashCode();
		}

		public static bool operator ==(TrustServiceName left, TrustServiceName right) {
			// The object casts stop this check from calling the operator again; the same check
			// also covers both sides being null.
			if ((object)left == (object)right) {
				return true;
			} else if (left is null || right is null) {
				return false;
			} else {
				return left.Equals(right);
			}
		}

		public static bool operator !=(TrustServiceName left, TrustServiceName right) {
			return !(left == right);
		}

		public static implicit operator TrustServiceName(string name) {
			return new TrustServiceName(name);
		}

		public static readonly TrustServiceName NeoID = "NeoID";

		public static readonly TrustServiceName SerproID = "SerproID";

		public static readonly TrustServiceName RemoteID = "RemoteID";

		public static readonly TrustServiceName BirdID = "BirdID";

		public static readonly TrustServiceName Serasa = "Serasa";

		public static readonly TrustServiceName SafeID = "SafeID";

		public static readonly TrustServiceName VIDaaS = "VIDaaS";

		public static readonly TrustServiceName DSCloud = "DSCloud";

		public static readonly TrustServiceName GovBR = "GovBR";

		public static readonly TrustServiceName GovBRStaging = "GovBRStaging";

		public static readonly TrustServiceName MelsanoID = "MelsanoID";

		public static readonly TrustServiceName Syngular = "Syngular";

	}
}
