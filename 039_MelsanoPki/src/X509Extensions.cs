/*
 * Wraps BouncyCastle's parsed X.509 attributes and extensions in lookup tables keyed by dotted OID
 * string, and decodes chosen entries into this library's types. X509Attributes builds one
 * X509Attribute per attribute, each holding its values as DER bytes. Its lookups either throw,
 * return null or default, or, in the Try forms, log and skip values that fail to decode.
 * X509Extensions copies every extension into an X509Extension holding its id, critical flag and
 * raw value octets, and keeps the BouncyCastle object for internal use. Its typed getters find an
 * extension by OID, parse the stored bytes and convert the result.
 */
using BC = Org.BouncyCastle;
namespace Melsano.Pki {
	/// <summary>
	/// One attribute, held as its type OID and a list of DER encodings with one entry per value, in
	/// the order the attribute lists them.
	/// </summary>
	public class X509Attribute {
		private string _Type;
		private System.Collections.Generic.List<byte[]> _EncodedValues;

		/// <summary>
		/// Each value is turned into DER bytes with GetDerEncoded, so later decoding works from
		/// plain byte arrays instead of the BouncyCastle object.
		/// </summary>
		private X509Attribute(BC.Asn1.X509.AttributeX509 attr) {
			this.Type = attr.AttrType.Id;
			this.EncodedValues = new System.Collections.Generic.List<byte[]>();
			foreach (BC.Asn1.Asn1Encodable enc in attr.AttrValues) {
				this.EncodedValues.Add(enc.GetDerEncoded());
			}
		}

		public string Type {
			get {
				return _Type;
			}
			set {
				_Type = value;
			}
		}

		public System.Collections.Generic.List<byte[]> EncodedValues {
			get {
				return _EncodedValues;
			}
			set {
				_EncodedValues = value;
			}
		}

		internal static X509Attribute GetInstance(BC.Asn1.X509.AttributeX509 attr) {
			return new X509Attribute(attr);
		}
	}

	/// <summary>
	/// Attributes indexed by type OID string, built once from an ASN.1 sequence of attributes.
	/// </summary>
	public class X509Attributes {
		private System.Collections.Generic.Dictionary<string, X509Attribute> _Attributes;

		private X509Attributes(BC.Asn1.Asn1Sequence atsAsn1) {
			this._Attributes = new System.Collections.Generic.Dictionary<string, X509Attribute>();
			foreach (object obj in atsAsn1) {
				BC.Asn1.X509.AttributeX509 attr = BC.Asn1.X509.AttributeX509.GetInstance(obj);
				// Assigning by index instead of calling Add means a repeated type OID does not
				// throw; the later attribute in the sequence replaces the earlier one.
				_Attributes[attr.AttrType.Id] = X509Attribute.GetInstance(attr);
			}
		}

		internal static X509Attributes GetInstance(BC.Asn1.Asn1Sequence atsAsn1) {
			return new X509Attributes(atsAsn1);
		}

		/// <summary>
		/// Same as Get with throwOnNotFound set to true, so a missing OID throws.
		/// </summary>
		public X509Attribute this[string oid] {
			get {
				return this.Get(oid, true);
			}
		}

		/// <summary>
		/// Returns a new list of the keys, so changing it leaves the table untouched.
		/// </summary>
		public System.Collections.Generic.List<string> GetOids() {
			return System.Linq.Enumerable.ToList<string>(this._Attributes.Keys);
		}

		/// <summary>
		/// Returns null only when the OID is absent and throwOnNotFound is false; otherwise a
		/// missing OID throws, with the OID appended to the message.
		/// </summary>
		public X509Attribute Get(string oid, bool throwOnNotFound = true) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(oid, out attr);
			if (found) return attr;

			if (throwOnNotFound) throw new System.Exception(t.A(1625679198) + oid);
			return null;
		}

		/// <summary>
		/// Decodes only the first value through Asn1Util.DecodeAs and ignores any later values; an
		/// attribute with no values makes First throw. When the OID is absent and throwOnNotFound
		/// is false, the result is default(T), which is null for reference types.
		/// </summary>
		public T GetAndDecodeValueAs<T>(string oid, bool throwOnNotFound = true) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(oid, out attr);
			if (found) {
				return Asn1.Asn1Util.DecodeAs<T>(System.Linq.Enumerable.First<byte[]>(attr.EncodedValues));
			}
			if (throwOnNotFound) throw new System.Exception(t.A(1625679198) + oid);
			return default(T);
		}

		/// <summary>
		/// Decodes every value into T, keeping their order; one value that fails to decode aborts
		/// the whole call with its exception. Returns null, not an empty list, when the OID is
		/// absent and throwOnNotFound is false.
		/// </summary>
		public System.Collections.Generic.List<T> GetAndDecodeValuesAs<T>(string oid, bool throwOnNotFound = true) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(oid, out attr);
			if (found) {
				return attr.EncodedValues.ConvertAll<T>(o => Asn1.Asn1Util.DecodeAs<T>(o));
			}
			if (throwOnNotFound) throw new System.Exception(t.A(1625679198) + oid);
			return null;
		}

		/// <summary>
		/// Never returns null: the list is empty when the attribute is absent. A value that fails
		/// to decode lets its exception reach the caller.
		/// </summary>
		public System.Collections.Generic.List<Certificates.Attributes.AuthenticationInfoAttribute> GetAuthenticationInfos() {
			System.Collections.Generic.List<Certificates.Attributes.AuthenticationInfoAttribute> authInfos = new System.Collections.Generic.List<Certificates.Attributes.AuthenticationInfoAttribute>();
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.AuthenticationInfoAttribute, out attr);
			if (found) {
				authInfos.AddRange(System.Linq.Enumerable.Select<byte[], Certificates.Attributes.AuthenticationInfoAttribute>(attr.EncodedValues, o => Certificates.Attributes.AuthenticationInfoAttribute.Decode(o)));
			}
			return authInfos;
		}

		/// <summary>
		/// Values that fail to decode are logged as warnings and skipped. Returns true only when at
		/// least one value decoded; otherwise authInfos is null, whether the attribute was missing
		/// or every value failed. Example: three values with the second malformed give true and a
		/// two-item list.
		/// </summary>
		public bool TryGetAuthenticationInfos(out System.Collections.Generic.List<Certificates.Attributes.AuthenticationInfoAttribute> authInfos) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.AuthenticationInfoAttribute, out attr);
			if (found) {
				authInfos = new System.Collections.Generic.List<Certificates.Attributes.AuthenticationInfoAttribute>();
				foreach (byte[] bytes in attr.EncodedValues) {
					try {
						authInfos.Add(Certificates.Attributes.AuthenticationInfoAttribute.Decode(bytes));
					} catch (System.Exception ex) {
						Logger.Warning(ex, string.Format(t.A(1625679544), ex), new object[0]);
					}
				}
				if (System.Linq.Enumerable.Any<Certificates.Attributes.AuthenticationInfoAttribute>(authInfos)) {
					return true;
				}
			}
			authInfos = null;
			return false;
		}

		/// <summary>
		/// Same pattern as GetAuthenticationInfos, applied to the access identity attribute: an
		/// empty list when absent, and decode errors reach the caller.
		/// </summary>
		public System.Collections.Generic.List<Certificates.Attributes.AccessIdentityAttribute> GetAccessIdentities() {
			System.Collections.Generic.List<Certificates.Attributes.AccessIdentityAttribute> identities = new System.Collections.Generic.List<Certificates.Attributes.AccessIdentityAttribute>();
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.AccessIdentityAttribute, out attr);
			if (found) {
				identities.AddRange(System.Linq.Enumerable.Select<byte[], Certificates.Attributes.AccessIdentityAttribute>(attr.EncodedValues, o => Certificates.Attributes.AccessIdentityAttribute.Decode(o)));
			}
			return identities;
		}

		/// <summary>
		/// Same rules as TryGetAuthenticationInfos: bad values are logged and skipped, and the
		/// method returns false with null when nothing decodes.
		/// </summary>
		public bool TryGetAccessIdentities(out System.Collections.Generic.List<Certificates.Attributes.AccessIdentityAttribute> identities) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.AccessIdentityAttribute, out attr);
			if (found) {
				identities = new System.Collections.Generic.List<Certificates.Attributes.AccessIdentityAttribute>();
				foreach (byte[] bytes in attr.EncodedValues) {
					try {
						identities.Add(Certificates.Attributes.AccessIdentityAttribute.Decode(bytes));
					} catch (System.Exception ex) {
						Logger.Warning(ex, string.Format(t.A(1625679603), ex), new object[0]);
					}
				}
				if (System.Linq.Enumerable.Any<Certificates.Attributes.AccessIdentityAttribute>(identities)) {
					return true;
				}
			}
			identities = null;
			return false;
		}

		/// <summary>
		/// Decodes only the first role value and drops any later roles. Returns null when the
		/// attribute is absent and throwOnNotFound is false.
		/// </summary>
		[System.Obsolete("Use methods GetRoles() or TryGetRoles() instead, since multiple roles may be present")]
		public Certificates.Attributes.RoleAttribute GetRole(bool throwOnNotFound = true) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.RoleAttribute, out attr);
			if (found) {
				return Certificates.Attributes.RoleAttribute.Decode(System.Linq.Enumerable.First<byte[]>(attr.EncodedValues));
			}
			if (throwOnNotFound) throw new System.Exception(t.A(1625679198) + Oids.RoleAttribute);
			return null;
		}

		/// <summary>
		/// Decodes all role values and lets a decode error escape. When the attribute is absent and
		/// throwOnNotFound is false, it returns an empty list, whereas GetRole returns null.
		/// </summary>
		[System.Obsolete("Use methods GetRoles() or TryGetRoles() instead, which are more clear regarding exception handling")]
		public System.Collections.Generic.List<Certificates.Attributes.RoleAttribute> GetRoles(bool throwOnNotFound) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.RoleAttribute, out attr);
			if (found) {
				return attr.EncodedValues.ConvertAll<Certificates.Attributes.RoleAttribute>(o => Certificates.Attributes.RoleAttribute.Decode(o));
			}
			if (throwOnNotFound) throw new System.Exception(t.A(1625679198) + Oids.RoleAttribute);
			return new System.Collections.Generic.List<Certificates.Attributes.RoleAttribute>();
		}

		/// <summary>
		/// Returns an empty list when the role attribute is absent; decode errors reach the caller.
		/// </summary>
		public System.Collections.Generic.List<Certificates.Attributes.RoleAttribute> GetRoles() {
			System.Collections.Generic.List<Certificates.Attributes.RoleAttribute> roles = new System.Collections.Generic.List<Certificates.Attributes.RoleAttribute>();
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.RoleAttribute, out attr);
			if (found) {
				roles.AddRange(System.Linq.Enumerable.Select<byte[], Certificates.Attributes.RoleAttribute>(attr.EncodedValues, o => Certificates.Attributes.RoleAttribute.Decode(o)));
			}
			return roles;
		}

		/// <summary>
		/// Undecodable role values are logged and skipped. Returns true only if at least one role
		/// decoded; otherwise roles is null.
		/// </summary>
		public bool TryGetRoles(out System.Collections.Generic.List<Certificates.Attributes.RoleAttribute> roles) {
			X509Attribute attr;
			bool found = this._Attributes.TryGetValue(Oids.RoleAttribute, out attr);
			if (found) {
				roles = new System.Collections.Generic.List<Certificates.Attributes.RoleAttribute>();
				foreach (byte[] bytes in attr.EncodedValues) {
					try {
						roles.Add(Certificates.Attributes.RoleAttribute.Decode(bytes));
					} catch (System.Exception ex) {
						Logger.Warning(ex, string.Format(t.A(1625679398), ex), new object[0]);
					}
				}
				if (System.Linq.Enumerable.Any<Certificates.Attributes.RoleAttribute>(roles)) {
					return true;
				}
			}
			roles = null;
			return false;
		}
	}

	/// <summary>
	/// One extension, held as its OID string, its critical flag and the contents of its extnValue
	/// OCTET STRING. The values are set once through private setters and exposed read-only.
	/// </summary>
	public class X509Extension {
		string _Id;
		bool _IsCritical;
		byte[] _ValueEncoded;

		internal X509Extension(string id, bool IsCritical, byte[] ValueEncoded) {
			this.SetId(id);
			this.SetIsCritical(IsCritical);
			this.SetValueEncoded(ValueEncoded);
		}

		public string Id {
			get {
				return _Id;
			}
		}
		private void SetId(string Id) {
			this._Id = Id;
		}

		public bool IsCritical {
			get {
				return _IsCritical;
			}
		}
		private void SetIsCritical(bool IsCritical) {
			this._IsCritical = IsCritical;
		}

		public byte[] ValueEncoded {
			get {
				return _ValueEncoded;
			}
		}
		private void SetValueEncoded(byte[] ValueEncoded) {
			this._ValueEncoded = ValueEncoded;
		}

		/// <summary>
		/// Looks up the extension for oid in the BouncyCastle collection and unwraps its outer
		/// OCTET STRING, so ValueEncoded holds the encoding of the extension's own structure.
		/// </summary>
		internal static X509Extension GetInstance(BC.Asn1.DerObjectIdentifier oid, BC.Asn1.X509.X509Extensions bcExtensions) {
			BC.Asn1.X509.X509Extension bcExtension = bcExtensions.GetExtension(oid);
			return new X509Extension(oid.Id, bcExtension.IsCritical, bcExtension.Value.GetOctets());
		}
	}

	/// <summary>
	/// Extension table keyed by OID string and built once at construction. A null BouncyCastle
	/// collection yields an empty table, so every lookup then reports not found.
	/// </summary>
	public class X509Extensions {
		BC.Asn1.X509.X509Extensions _BCExtensions;
		System.Collections.Generic.Dictionary<string, X509Extension> _Extended;
		LazyLoadedValue _authorityInformationAccess;

		private X509Extensions(BC.Asn1.X509.X509Extensions bcExtensions) {
			this.SetBCExtensions(bcExtensions);
			if (bcExtensions == null) {
				this._Extended = new System.Collections.Generic.Dictionary<string, X509Extension>();
			} else {
				// ToDictionary throws if two extensions report the same Id.
				this._Extended = System.Linq.Enumerable.ToDictionary<X509Extension, string>(
					System.Linq.Enumerable.Select<BC.Asn1.DerObjectIdentifier, X509Extension>(bcExtensions.GetExtensionOids(), oid => X509Extension.GetInstance(oid, bcExtensions)),
					x509Extension => x509Extension.Id);
			}
		}

		/// <summary>
		/// The BouncyCastle collection passed at construction, which may be null.
		/// </summary>
		internal BC.Asn1.X509.X509Extensions BCExtensions {
			get {
				return _BCExtensions;
			}
		}
		private void SetBCExtensions(BC.Asn1.X509.X509Extensions BCExtensions) {
			this._BCExtensions = BCExtensions;
		}

		internal static X509Extensions GetInstance(BC.Asn1.X509.X509Extensions bcExtensions) {
			return new X509Extensions(bcExtensions);
		}

		/// <summary>
		/// Same as Get with throwOnNotFound set to true, so an absent OID throws.
		/// </summary>
		public X509Extension this[string oid] {
			get {
				return this.Get(oid, true);
			}
		}

		/// <summary>
		/// Returns null only when throwOnNotFound is false; otherwise a missing id throws, with the
		/// id appended to the message.
		/// </summary>
		public X509Extension Get(string extensionId, bool throwOnNotFound = true) {
			if (this._Extended.ContainsKey(extensionId)) return this._Extended[extensionId];

			if (throwOnNotFound) throw new System.Exception(t.A(1625679375) + extensionId);
			return null;
		}

		public bool Contains(string extensionId) {
			return this._Extended.ContainsKey(extensionId);
		}

		public bool TryGet(string extensionId, out X509Extension extension) {
			return this._Extended.TryGetValue(extensionId, out extension);
		}

		/// <summary>
		/// Returns a new list, so callers may change it freely. Items come in the dictionary's
		/// enumeration order.
		/// </summary>
		public System.Collections.Generic.List<X509Extension> GetAllExtensions() {
			return new System.Collections.Generic.List<X509Extension>(this._Extended.Values);
		}

		/// <summary>
		/// Throws when the OID of any critical extension is missing from processedExtensions,
		/// naming every such OID in one message; non-critical extensions are never checked.
		/// Example: with critical extensions A and B, a processed list of A throws naming B, while
		/// a list of A and B passes.
		/// </summary>
		public void CheckForUnprocessedCritical(System.Collections.Generic.IEnumerable<string> processedExtensions) {
			System.Collections.Generic.List<X509Extension> unprocessedCritical = System.Linq.Enumerable.ToList<X509Extension>(this._Extended.Values).FindAll(
					x509Extension => (x509Extension.IsCritical && !System.Linq.Enumerable.Contains(processedExtensions, x509Extension.Id)));
			if (unprocessedCritical.Count > 0) {
				throw new System.Exception(t.A(1625679465) + string.Join(t.A(1626016083), System.Linq.Enumerable.Select<X509Extension, string>(unprocessedCritical, e => e.Id)));
			}
		}

		/// <summary>
		/// Returns null when the extension is absent. Otherwise the value is parsed as a sequence
		/// and wrapped in this library's AuthorityInformationAccess.
		/// </summary>
		public AuthorityInformationAccess GetAuthorityInformationAccess() {
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionAuthorityInformationAccess, out ext);
			if (!found) return null;
			return new AuthorityInformationAccess(BC.Asn1.X509.AuthorityInformationAccess.GetInstance(
				BC.Asn1.Asn1Sequence.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded))));
		}

		/// <summary>
		/// Returns null when the extension is absent. Otherwise it returns only the keyIdentifier
		/// bytes, not the issuer or serial parts of the structure.
		/// </summary>
		public byte[] GetAuthorityKeyIdentifier() {
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionAuthorityKeyIdentifier, out ext);
			if (!found) return null;
			return BC.Asn1.X509.AuthorityKeyIdentifier.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded)).GetKeyIdentifier();
		}

		/// <summary>
		/// The subject key identifier's value is itself an OCTET STRING, so GetOctets strips that
		/// second wrapper and returns the bare identifier bytes.
		/// </summary>
		public byte[] GetSubjectKeyIdentifier() {
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionSubjectKeyIdentifier, out ext);
			if (!found) return null;
			return BC.Asn1.Asn1OctetString.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded)).GetOctets();
		}

		/// <summary>
		/// The policies of the certificate policies extension, in order; empty when the extension
		/// is absent.
		/// </summary>
		public System.Collections.Generic.List<CertificatePolicy> GetCertificatePolicies() {
			var policies = new System.Collections.Generic.List<CertificatePolicy>();
			X509Extension ext;
			if (!this.TryGet(Oids.X509ExtensionCertificatePolicies, out ext)) return policies;
			// Each element of the outer sequence is one policy entry, converted by
			// CertificatePolicy.GetInstance; a conversion error reaches the caller.
			foreach (var policyInfo in BC.Asn1.Asn1Sequence.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded))) {
				policies.Add(CertificatePolicy.GetInstance(policyInfo));
			}
			return policies;
		}

		/// <summary>
		/// Unlike GetCertificatePolicies, this returns null rather than an empty list when the
		/// extension is absent. The points keep their encoded order.
		/// </summary>
		public System.Collections.Generic.List<CrlDistributionPoint> GetCrlDistributionPoints() {
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionCrlDistributionPoints, out ext);
			if (!found) return null;
			BC.Asn1.X509.DistributionPoint[] bcPoints = BC.Asn1.X509.CrlDistPoint.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded)).GetDistributionPoints();
			return System.Linq.Enumerable.ToList<CrlDistributionPoint>(System.Linq.Enumerable.Select<BC.Asn1.X509.DistributionPoint, CrlDistributionPoint>(bcPoints, bcPoint => CrlDistributionPoint.GetInstance(bcPoint)));
		}

		/// <summary>
		/// Returns null when the extension is absent. Otherwise the DER integer is converted to a
		/// .NET BigInteger, so values wider than 64 bits are kept.
		/// </summary>
		public System.Numerics.BigInteger? GetCrlNumber() {
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionCrlNumber, out ext);
			if (!found) return null;
			return Extensions.ToNetBigInteger(BC.Asn1.DerInteger.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded)));
		}

		private System.Collections.Generic.List<CertificatePolicy> getCertificatePolicies() {
			System.Collections.Generic.List<CertificatePolicy> policies = new System.Collections.Generic.List<CertificatePolicy>();
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionCertificatePolicies, out ext);
			if (found) {
				BC.Asn1.Asn1Sequence seqPolicies = BC.Asn1.Asn1Sequence.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded));

				foreach (object objPolicyInformation in seqPolicies) {
					policies.Add(CertificatePolicy.GetInstance(objPolicyInformation));
				}
			}
			return policies;
		}

		/// <summary>
		/// Returns null when the extension is absent. Each known purpose OID sets its flag and
		/// unknown OIDs are skipped, so an extension holding only unrecognized purposes gives None
		/// rather than null. Example: server and client authentication give ServerAuth |
		/// ClientAuth.
		/// </summary>
		public ExtendedKeyUsage? GetExtendedKeyUsage() {
			X509Extension ext;
			bool found = this.TryGet(Oids.ExtendedKeyUsage, out ext);
			if (!found) return null;

			BC.Asn1.X509.ExtendedKeyUsage bcEKU = BC.Asn1.X509.ExtendedKeyUsage.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded));

			ExtendedKeyUsage usage = ExtendedKeyUsage.None;
			foreach (object obj in bcEKU.GetAllUsages()) {
				string oid = BC.Asn1.DerObjectIdentifier.GetInstance(obj).Id;
				if (oid == Oids.ExtendedKeyUsageAny) {
					usage |= ExtendedKeyUsage.Any;
				} else if (oid == Oids.ExtendedKeyUsageServerAuth) {
					usage |= ExtendedKeyUsage.ServerAuth;
				} else if (oid == Oids.ExtendedKeyUsageClientAuth) {
					usage |= ExtendedKeyUsage.ClientAuth;
				} else if (oid == Oids.ExtendedKeyUsageCodeSigning) {
					usage |= ExtendedKeyUsage.CodeSigning;
				} else if (oid == Oids.ExtendedKeyUsageEmailProtection) {
					usage |= ExtendedKeyUsage.EmailProtection;
				} else if (oid == Oids.ExtendedKeyUsageIpsecEndSystem) {
					usage |= ExtendedKeyUsage.IpsecEndSystem;
				} else if (oid == Oids.ExtendedKeyUsageIpsecTunnel) {
					usage |= ExtendedKeyUsage.IpsecTunnel;
				} else if (oid == Oids.ExtendedKeyUsageIpsecUser) {
					usage |= ExtendedKeyUsage.IpsecUser;
				} else if (oid == Oids.ExtendedKeyUsageTimeStamping) {
					usage |= ExtendedKeyUsage.TimeStamping;
				} else if (oid == Oids.ExtendedKeyUsageOcspSigning) {
					usage |= ExtendedKeyUsage.OcspSigning;
				} else if (oid == Oids.ExtendedKeyUsageDocumentSigning) {
					usage |= ExtendedKeyUsage.DocumentSigning;
				}
			}

			return usage;
		}

		/// <summary>
		/// Returns null when the extension is absent. Otherwise BouncyCastle's key usage bit mask
		/// is cast straight to KeyUsage, so each member is matched by its raw numeric value.
		/// </summary>
		public KeyUsage? GetKeyUsage() {
			X509Extension ext;
			bool found = this.TryGet(Oids.KeyUsage, out ext);
			if (!found) return null;
			BC.Asn1.X509.KeyUsage bcKeyUsage = BC.Asn1.X509.KeyUsage.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded));
			return (KeyUsage)bcKeyUsage.IntValue;
		}

		/// <summary>
		/// Returns an empty list when there is no subject alternative name. Otherwise it returns
		/// the DNS name entries in encoded order and drops every other kind of name.
		/// </summary>
		public System.Collections.Generic.List<string> GetDnsNames() {
			System.Collections.Generic.List<string> dnsNames = new System.Collections.Generic.List<string>();

			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionSubjectAlternativeName, out ext);
			if (!found) return dnsNames;

			System.Collections.Generic.List<GeneralName> generalNames = GeneralNames.Decode(ext.ValueEncoded).FindAll(
				generalName => (generalName.Choice == GeneralName.Choices.DnsName));
			if (generalNames != null) {
				dnsNames = generalNames.ConvertAll<string>(generalName => (string)generalName.Value);
			}

			return dnsNames;
		}

		/// <summary>
		/// Collects the RFC 822 name entries of the subject alternative name in encoded order.
		/// Returns an empty list when the extension is absent.
		/// </summary>
		public System.Collections.Generic.List<string> GetRfc822Names() {
			System.Collections.Generic.List<string> rfc822Names = new System.Collections.Generic.List<string>();
			X509Extension ext;
			if (this.TryGet(Oids.X509ExtensionSubjectAlternativeName, out ext)) {
				GeneralNames generalNamesObj = GeneralNames.Decode(ext.ValueEncoded);
				rfc822Names.AddRange(
					generalNamesObj.FindAll(generalName => (generalName.Choice == GeneralName.Choices.Rfc822Name))
						.ConvertAll<string>(generalName => (string)(generalName != null ? generalName.Value : null))
				);
			}

			return rfc822Names;
		}


		/// <summary>
		/// Returns null when the extension is absent. Each element of the outer sequence becomes
		/// one QualifiedCertificateStatement, and the extension's critical flag is carried into the
		/// result.
		/// </summary>
		public QualifiedCertificateStatementsExtension GetQualifiedCertificateStatements() {
			X509Extension ext;
			bool found = this.TryGet(Oids.X509ExtensionQualifiedCertificateStatements, out ext);
			if (!found) return null;

			System.Collections.Generic.List<QualifiedCertificateStatement> qcStatements = new System.Collections.Generic.List<QualifiedCertificateStatement>();
			foreach (object obj in BC.Asn1.Asn1Sequence.GetInstance(InternalUtil.ToAsn1Object(ext.ValueEncoded))) {
				QualifiedCertificateStatement qcStatement = QualifiedCertificateStatement.GetInstance(BC.Asn1.X509.Qualified.QCStatement.GetInstance(obj));
				qcStatements.Add(qcStatement);
			}

			return new QualifiedCertificateStatementsExtension(qcStatements, ext.IsCritical);
		}
	}
}
