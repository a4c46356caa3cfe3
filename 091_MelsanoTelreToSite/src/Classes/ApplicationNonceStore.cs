/*
 * Keeps the nonces used by certificate authentication, either as database authentication records
 * for one user or as a single value held in memory. In the database store, Store creates the
 * record and exposes it through AuthProcessCreated. CheckAndRemove accepts a nonce only if a
 * record exists and has not expired.
 */
using Melsano.Pki;
using Melsano.Pki.Codec;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Melsano.TelreTo.Site.Classes {

	public class ApplicationNonceStore : INonceStore {

		private ApplicationDbContext dbContext;
		private ApplicationUser user;

		public Authentication AuthProcessCreated { get; private set; }

		public ApplicationNonceStore(ApplicationDbContext dbContext, ApplicationUser user) {
			this.dbContext = dbContext;
			this.user = user;
		}

		public void Store(byte[] nonce) {
			var authProcess = Authentication.Insert(dbContext, user);
			authProcess.Nonce = nonce;
			authProcess.ClientSideSignature = ClientSideSignature.Create(nonce, PKCertificateAuthentication.DigestAlgorithm, null);
			this.AuthProcessCreated = authProcess;
		}

		public bool CheckAndRemove(byte[] nonce) {
			var authProcess = dbContext.Authentications.FirstOrDefault(p => p.Nonce == nonce && p.UserId == user.Id);
			if (authProcess == null) {
				return false;
			}
			bool expired = authProcess.IsExpired;
			// The record is removed even when it has expired, so the same nonce cannot be checked
			// twice.
			Authentication.Remove(dbContext, authProcess);
			return !expired;
		}
	}

	public class PseudoNonceStore : INonceStore {

		public byte[] StoredNonce { get; private set; }

		public PseudoNonceStore() {
		}

		public PseudoNonceStore(byte[] nonce) {
			StoredNonce = nonce;
		}

		public bool CheckAndRemove(byte[] nonce) {
			// The comparison is byte by byte, and the stored nonce is kept, so the same nonce
			// passes again.
			return nonce.SequenceEqual(StoredNonce);
		}

		public void Store(byte[] nonce) {
			StoredNonce = nonce;
		}

	}
}
