using System;
using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Represents the type of commitment made by a signer, when there is more than one,
	/// as defined in ETSI TS 101 733 (CAdES Electronic Signatures)
	/// </summary>
	public class CommitmentType {

		private string _oid;
		private string _description;

		#region Pre-defined commitment types

		/// <summary>
		/// The signer commits to the content of the signed data object. Specific
		/// semantics may be provided with the object, usually in the data content type
		/// or in an extended key usage extension within the signing certificate.
		/// </summary>
		public static readonly CommitmentType ProofOfOrigin = new CommitmentType(
			BC.Asn1.Esf.CommitmentTypeIdentifier.ProofOfOrigin.Id, Resources.lblProofOfOrigin
		);

		/// <summary>
		/// The actor indicates to the verifier that it has received the signed data
		/// object's content. It indicates no endorsement of the content, just that
		/// it has been received.
		/// </summary>
		public static readonly CommitmentType ProofOfReceipt = new CommitmentType(
			BC.Asn1.Esf.CommitmentTypeIdentifier.ProofOfReceipt.Id, Resources.lblProofOfReceipt
		);

		/// <summary>
		/// The TSP provides a delivery service that either directly includes this signature
		/// or supports the use of this signature within the service.
		/// </summary>
		public static readonly CommitmentType ProofOfDelivery = new CommitmentType(
			BC.Asn1.Esf.CommitmentTypeIdentifier.ProofOfDelivery.Id, Resources.lblProofOfDelivery
		);

		/// <summary>
		/// The entity indicates that it has sent the signed data object. It does not
		/// indicate endorsement of the signed data object, nor does it indicate receipt
		/// by other recipients.
		/// </summary>
		public static readonly CommitmentType ProofOfSender = new CommitmentType(
			BC.Asn1.Esf.CommitmentTypeIdentifier.ProofOfSender.Id, Resources.lblProofOfSender
		);

		/// <summary>
		/// The signer approves the associated data object (attribute, electronic document,
		/// etc.). This commitment is often used when multiple-parties need to sign the
		/// same data object, where each signer has a different role. In this case, a
		/// signature policy may specify the exact semantics of this commitment type.
		/// </summary>
		public static readonly CommitmentType ProofOfApproval = new CommitmentType(
			BC.Asn1.Esf.CommitmentTypeIdentifier.ProofOfApproval.Id, Resources.lblProofOfApproval
		);

		/// <summary>
		/// The signer creates an encoded object, which it does not necessarily send to
		/// anyone. It merely approves of the object (attribute, electronic document, etc.).
		/// </summary>
		public static readonly CommitmentType ProofOfCreation = new CommitmentType(
			BC.Asn1.Esf.CommitmentTypeIdentifier.ProofOfCreation.Id, Resources.lblProofOfCreation
		);

		/// <summary>
		/// Lookup table for GetInstance; only these six are returned as shared instances, and any
		/// other OID gets a fresh object that still compares equal by OID.
		/// </summary>
		private static List<CommitmentType> _typeList = new List<CommitmentType> {
			ProofOfOrigin,
			ProofOfReceipt,
			ProofOfDelivery,
			ProofOfSender,
			ProofOfApproval,
			ProofOfCreation
		};

		#endregion

		/// <summary>
		/// Private so callers go through GetInstance, which reuses the predefined instances for
		/// known OIDs.
		/// </summary>
		private CommitmentType(string oid, string description = null) {
			this.Oid = oid;
			this.Description = description;
		}

		/// <summary>
		/// The OID of the commitment type
		/// </summary>
		public string Oid {
			get {
				return _oid;
			}
			private set {
				_oid = value;
			}
		}

		internal string Description {
			get {
				return _description;
			}
			private set {
				_description = value;
			}
		}

		/// <summary>
		/// A known OID returns the predefined instance and ignores the given description, so its
		/// localized label wins; an unknown OID builds a new object whose ToString falls back to
		/// the OID when no description is passed.
		/// </summary>
		internal static CommitmentType GetInstance(string oid, string description = null) {
			var exists = _typeList.FirstOrDefault(x => x.Oid == oid);
			if(exists != null) return exists;
			return new CommitmentType(oid, description);
		}

		/// <summary>
		/// Only the commitment type identifier is read; any qualifiers in the indication are
		/// dropped, and unknown types get no description.
		/// </summary>
		internal static CommitmentType GetInstance(BC.Asn1.Asn1Encodable obj) {
			return GetInstance(
				BC.Asn1.Esf.CommitmentTypeIndication.GetInstance(obj).CommitmentTypeID.Id
			);
		}

		/// <summary>
		/// Encodes only the OID, so a round trip through GetInstance keeps the type but never
		/// qualifiers.
		/// </summary>
		internal BC.Asn1.Asn1Encodable GetAsn1() {
			return new BC.Asn1.Esf.CommitmentTypeIndication(
				new BC.Asn1.DerObjectIdentifier(this.Oid)
			);
		}

		/// <summary>
		/// Gets a string representation of this object, suitable to be shown to users.
		/// </summary>
		/// <returns>The string representation</returns>
		public override string ToString() {
			// An empty description is treated like a missing one, so users see the raw OID instead
			// of a blank label.
			if(!String.IsNullOrEmpty(this.Description))
				return this.Description;
			return this.Oid;
		}

		#region Equality operators

		/// <summary>
		/// Checks if this object is equal to another.
		/// </summary>
		/// <param name="a">First object</param>
		/// <param name="b">Second object</param>
		/// <returns><c>true</c> if <paramref name="a"/> is equal to <paramref name="b"/>, <c>false otherwise</c></returns>
		public static bool operator ==(CommitmentType a, CommitmentType b) {
			// reference equal or both null
			if(ReferenceEquals(a, b)) return true;

			// others null?
			if(((object)a == null) || ((object)b == null)) return false;

			// Equality looks at the OID only; the description never takes part, so two instances
			// with different labels but the same OID are equal.
			return
				(a.Oid == b.Oid);
		}
		/// <summary>
		/// Checks if this object is not equal to another.
		/// </summary>
		/// <param name="a">First object</param>
		/// <param name="b">Second object</param>
		/// <returns><c>true</c> if <paramref name="a"/> is not equal to <paramref name="b"/>, <c>false otherwise</c></returns>
		public static bool operator !=(CommitmentType a, CommitmentType b) {
			return !(a == b);
		}
		/// <summary>
		/// Checks if this object is equal to another.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns><c>true</c> if the objects are equal, <c>false otherwise</c></returns>
		public override bool Equals(object obj) {
			// A null or a different type gives false before the operator runs.
			if(!(obj is CommitmentType)) return false;
			return this == (CommitmentType)obj;
		}
		/// <summary>
		/// Checks if this object is equal to another.
		/// </summary>
		/// <param name="other"></param>
		/// <returns><c>true</c> if the objects are equal, <c>false otherwise</c></returns>
		public bool Equals(CommitmentType other) {
			return this == other;
		}
		/// <summary>
		/// Returns the hash code for this object.
		/// </summary>
		/// <returns>The hash code for this object</returns>
		public override int GetHashCode() {
			// Hashes the OID to stay consistent with equality; an instance built with a null OID
			// throws here.
			return this.Oid.GetHashCode();
		}
		#endregion
	}
}
