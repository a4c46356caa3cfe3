using System;
using System.Linq;
using System.Collections.Generic;

namespace Melsano.Pki {

	/// <summary>
	/// An implementation of <see cref="ITrustArbitrator"/> that is a composition of other trust arbitrators.<para>
	/// An instance of this class is created by the <see cref="LinkedTrustArbitratorExtension.GetLinkedWith(ITrustArbitrator, ITrustArbitrator[])"/> method.</para></summary>
	public class LinkedTrustArbitrator : ITrustArbitrator {

		/// <summary>
		/// Creates a new instance of <see cref="LinkedTrustArbitrator"/>.
		/// </summary>
		public LinkedTrustArbitrator() {
			// The list starts empty; with no arbitrators IsRootTrusted always returns false.
			this.Arbitrators = new List<ITrustArbitrator>();
		}


		/// <summary>
		/// Create a new instance of <see cref="LinkedTrustArbitrator"/> based on another
		/// </summary>
		/// <param name="arbitrator">The <see cref="LinkedTrustArbitrator"/> which will be copied to the new one.</param>
		public LinkedTrustArbitrator(LinkedTrustArbitrator arbitrator)
			: this() {
			// Copies the list entries, not the arbitrators themselves; the two instances share the
			// same arbitrator objects but have independent lists.
			foreach (var a in arbitrator.Arbitrators) {
				this.Arbitrators.Add(a);
			}
		}


		/// <summary>
		/// Initializes a new instance of <see cref="LinkedTrustArbitrator"/> with the given arbitrators.
		/// </summary>
		/// <param name="arbitrators">The arbitrators to be added.</param>
		public LinkedTrustArbitrator(params ITrustArbitrator[] arbitrators)
			: this() {
			// A null array would make AddRange throw here; an empty array yields an arbitrator
			// that trusts nothing.
			this.Arbitrators.AddRange(arbitrators);
		}


		/// <summary>
		/// The wrapped arbitrators.
		/// </summary>
		internal List<ITrustArbitrator> Arbitrators {
			get; private set;
		}


		/// <summary>
		/// Adds a trust arbitrator.
		/// </summary>
		/// <param name="arbitrator">The arbitrator to be added.</param>
		public void Add(ITrustArbitrator arbitrator) {
			this.Arbitrators.Add(arbitrator);
		}

		/// <summary>
		/// Adds a number of trust arbitrators.
		/// </summary>
		/// <param name="arbitrators">The arbitrators to be added.</param>
		public void Add(IEnumerable<ITrustArbitrator> arbitrators) {
			// The sequence is enumerated once, at the time of the call.
			this.Arbitrators.AddRange(arbitrators);
		}

		/// <summary>
		/// Clears the current list of arbitrators.
		/// </summary>
		public void Clear() {
			this.Arbitrators.Clear();
		}


		/// <summary>
		/// Determines whether a certificate chain root is trusted, delegating the validation to its internal list of <see cref="ITrustArbitrator"/>'s.
		/// </summary>
		/// <param name="root">The certificate chain root to check.</param>
		/// <param name="dateReference">The date reference. If null, use current time.</param>
		/// <param name="vr">The <see cref="ValidationResults"/> containing the test result</param>
		public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr) {
			vr = null;
			// Arbitrators are consulted in list order and the first one that trusts the root wins,
			// so order decides which arbitrator's results are returned.
			foreach (var a in Arbitrators) {
				// Each call overwrites vr, so on failure vr holds the results of the last
				// arbitrator tried; with an empty list it stays null and false is returned.
				if (a.IsRootTrusted(root, dateReference, out vr)) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Gets an <see cref="ICertificateStore"/> that contains the trusted certificates of this <see cref="ITrustArbitrator"/>.
		/// </summary>
		/// <returns>An <see cref="Melsano.Pki.Stores.ICertificateStore"/> containing the trusted certificates of this <see cref="ITrustArbitrator"/>.</returns>
		public Melsano.Pki.Stores.ICertificateStore GetCertificateStore() {
			// Builds a fresh composite store on each call from the current list, so later Add or
			// Clear calls are not reflected in a store already returned.
			return new Melsano.Pki.Stores.LinkedCertificateStore(this.Arbitrators.Select(x => x.GetCertificateStore()).ToArray());
		}

	}

	/// <summary>
	/// Extension-like class for factory methods
	/// </summary>
	public static class LinkedTrustArbitratorExtension {

		/// <summary>
		/// Extension-like method that composes two brust arbitrators.
		/// </summary>
		/// <param name="sourceArbitrator">The <see cref="ITrustArbitrator"/> to extend.</param>
		/// <param name="arbitrators">The trust arbitrators to be used to extend the source <see cref="ITrustArbitrator"/>.</param>
		/// <returns>A <see cref="ITrustArbitrator"/> composed of both sources.</returns>
		public static ITrustArbitrator GetLinkedWith(this ITrustArbitrator sourceArbitrator, params ITrustArbitrator[] arbitrators) {
			// A null source just yields a composite of the given arbitrators, so the method is
			// usable on an unset arbitrator variable.
			if (sourceArbitrator == null) {
				return new LinkedTrustArbitrator(arbitrators);
			} else {
				// Calls the params constructor with the source as its single element, so the
				// source is kept whole (even if it is itself linked) and stays first in the list,
				// ahead of the added arbitrators.
				var a = new LinkedTrustArbitrator(sourceArbitrator);
				a.Add(arbitrators);
				return a;
			}
		}

	}

}
