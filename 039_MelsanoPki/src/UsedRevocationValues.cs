using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki
{
	/// <summary>
	/// Wraps used Crls and Ocsps
	/// </summary>
	public class UsedRevocationValues
	{
		/// <summary>
		/// List of used CRLs.
		/// </summary>
		public List<Crl> UsedCrls { get; private set; }

		/// <summary>
		/// List of used OCSPs.
		/// </summary>
		public List<Ocsp> UsedOcsps { get; private set; }

		public UsedRevocationValues() {
			UsedCrls = new List<Crl>();
			UsedOcsps = new List<Ocsp>();
		}

		/// <summary>
		/// Union drops duplicates using the element types' equality and keeps first-seen order. New
		/// lists are assigned, so existing references to the old lists are not updated.
		/// </summary>
		internal void MergeWith(UsedRevocationValues other) {
			UsedCrls = UsedCrls.Union(other.UsedCrls).ToList();
			UsedOcsps = UsedOcsps.Union(other.UsedOcsps).ToList();
		}
	}
}
