/*
 * Maps one timestamp authority endpoint of a plan as an Entity Framework entity, holding its URL,
 * policy, priority, credentials and cached TSA certificate, and adapts it to a Pki
 * ITimestampRequester through the nested PkiRequester. GetTimestamp there picks a concrete client
 * by protocol and authentication method, requests the timestamp, re-caches the TSA signing
 * certificate when it differs, and records every attempt through TimestampRequest.InsertDirect in
 * a finally block. Enum properties persist through string columns: ProtocolCode via EnumEncoding
 * and AuthenticationMethodString via enum names. MakeDummyRequest runs the same path with a fixed
 * SHA-256 digest, mainly to learn the TSA certificate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using Melsano.CommonEntityFramework;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using NLog;

namespace Melsano.TelreTo.Site.Classes {
	public class TimestampRequester {

		internal const string ClassId = "7pHvcIG+5QsEi8yXbwmpeNZvSEZOCRn9j6FlxcHyV9qgzDzlayr3RfRn4v7o9uNhgjlIWKnR1SNK4Ea/vo0zTZbSH/aYHbylvH7IVnaz1C4i+1nzPqyMbdulToJK1opB6OCYfF1etpnH7LD7pkEXTx9nmHrnwDVvidLf+jZFywVJ7+IA9cqygJu0mi4TqUF2H3KLwaH8clve67nmVf+F+oBKXf9D6GgmWZl/oyq3LYEs5mD/cmDKT5BLQjkRJljyMk5t/n9eo+OHmkUzjHWse/Q5mcW1FCO7kFWb1ZfkTcjmXApKiQf+q4yTnGKWaszGehHrkUCZ8cgzjskj/99g2rNuoaAn3TWcXgKTyoNVqdrrOZYWegFd6+UrO2VP7JGRw9xWOOtBZWrl2bvJpu6wurzLDOJdTvPImKxMl9841Btoa7ks3psrPdThslHK32XY1vHuC+t7f/MTbJ89JeBj3TYslmFHs0W7HX+TbBJ2Mhz//dAUGE7zlpj3aWjq07guY7/U+10nTQqe0ad3EcQeDQi44ZDX0NA1zCtMkPOwF0x44xLPnQs9d+s1ciK8Rps+cFlQ4xVbTLRf1Y/6gIb7F9GqH9ntyH/TSBT0agCeTy1xRBj1stu2q/k7nBkKnZxrRThQMjse+iz6HGFCKQBsJq+RMmAROl2RrQvTNK3ttF/umMOIwkLtPb1aZMZuERbB3eqjUnSdIhzq3Fy4To3b+jf5l1JWFrvJcg++4iB/JAlPxOA8qWU/8PCfGNWoyW/Sl/kJl1qIceM2x+2BrBglPGwnjM1jpM969oZerdVWDEQUpMYKbtr0kIzieim9QAGcgVzgF6iRa1vtTZj/FmlMp6LVm019taO1bpWzlrFeRO39Iycmi8CGxIdLB/N/1A6VsfESKAg1cKp8zKxkUGIA5r4qsmGNykFiavl9DhN438MGBuaRs2ptRSVXFYrAXpDryqVtEflStrneEHLR9AoCIt5KYNEvKWOt8q8ONSy4nniKRrPc8a2g9YQqd3Qj3Gyr1N7KGLYFjyl04oLdpN4pM1tgQM6tqvTMaFMLSXAi8OTmCcvxjfC8hX38M5o9zJjgRPFsx7CLr+Elk/cZ//dqG0I1lSL8NJd1NJ9PMtFhmb/ulRuOSacpHwoCJV/1x7OfnJjQ6TrL61cpVtKQ/7ReciT40K4Wu9hCu5MJQEQiU88gnRG3nSgd1/4Oua0oc9jkQ4vAK1T5na1l/i8HxZc5AIufTRZ12vNxPIO801zF521FZ8kJPgT1m2B+RfAR3GzTyEQKqcipb5Ug5O52qQqVrRBUs+BI0AE+qSoT9x42N9OsYyQEO5dVQdj/1vxuBBTLiYM5bzZHK/2eCUc9rJB1p6L0DbXDouk5KHhcIxUGkzdT5AuSF+KHH62l9I2jUhjH2D6iTd+KlYgpuwrxnk/N6Rahz9p2fO7esIW88lJlUEAVR+zDBnmoKjk6kuEWE/1R6WyfjI2zK7SJrjhHP0+4CgV8zAM/727yGoaIkjTg2U18k43+vvdiCmj6T7CQ6cKfHEzftKY5aQHtqqI376CjoNcPatU=";

		/// <summary>
		/// Computed lazily on the first MakeDummyRequest and then shared by every instance in the
		/// process.
		/// </summary>
		private static DigestAlgorithmAndValue DummyRequestDigest;

		[Key]
		public Guid Id { get; set; }

		/// <summary>
		/// Part of the composite unique index IX_Name with PlanId first, so a name must be unique
		/// only within its plan.
		/// </summary>
		[Required, MaxLength(100), Index("IX_Name", 1, IsUnique = true)]
		public string Name { get; set; }

		[Required]
		public string Url { get; set; }

		[MaxLength(100)]
		public string TsaPolicyId { get; set; }

		[Required, Index("IX_Name", 0, IsUnique = true)]
		public Guid PlanId { get; set; }

		/// <summary>
		/// Lower values come first; Create gives a new requester the plan's highest usable priority
		/// plus one.
		/// </summary>
		[Required]
		public int Priority { get; set; }

		/// <summary>
		/// Holds the enum name of AuthenticationMethod; read and write it through that property.
		/// </summary>
		[Required, Column("AuthenticationMethod")]
		public string AuthenticationMethodString { get; set; }

		/// <summary>
		/// SHA-1 thumbprint matched against certificates with keys in the current user's personal
		/// store.
		/// </summary>
		public byte[] AuthCertificateThumbprint { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string OAuthBearerToken { get; set; }

		/// <summary>
		/// Encoded certificate written by CacheTsaCertificate and compared byte for byte after each
		/// timestamp.
		/// </summary>
		[Column("TsaCertificate")]
		public byte[] TsaCertificateBytes { get; set; }

		public virtual TimestampPlan Plan { get; set; }

		[InverseProperty("Requester")]
		public virtual ICollection<TimestampRequest> Requests { get; set; }

		public bool Deleted { get; set; }

		public bool IsAvailable { get; set; }

		public bool IsEnabled { get; set; }

		/// <summary>
		/// Not stored itself; persisted through ProtocolCode, whose setter fills it when EF loads
		/// the row.
		/// </summary>
		[NotMapped]
		public TimestampProtocols Protocol { get; set; }

		[Required, FixedLength(8), NonUnicode]
		public string ProtocolCode {
			get {
				return EnumEncoding.GetCode(Protocol);
			}
			set {
				Protocol = EnumEncoding.GetValue<TimestampProtocols>(value);
			}
		}

		[NotMapped]
		public AuthenticationMethods AuthenticationMethod {
			get {
				AuthenticationMethods method;
				// A null or unrecognized string yields NoAuth instead of throwing.
				if (Enum.TryParse(AuthenticationMethodString, out method)) {
					return method;
				}
				return Api.AuthenticationMethods.NoAuth;
			}
			set {
				AuthenticationMethodString = value.ToString();
			}
		}

		[NotMapped]
		public PKCertificateWithKey AuthCertificate {
			get {
				if (AuthCertificateThumbprint == null || AuthCertificateThumbprint.Length == 0) {
					return null;
				}
				// The store is opened and scanned on every access; null is returned when no
				// certificate matches.
				var certs = WindowsCertificateStore.LoadPersonalCurrentUser().GetCertificatesWithKey();
				return certs.FirstOrDefault(c => c.Certificate.ThumbprintSHA1.SequenceEqual(AuthCertificateThumbprint));
			}
		}

		[NotMapped]
		public PKCertificate TsaCertificate {
			get {
				if (TsaCertificateBytes != null && TsaCertificateBytes.Length > 0) {
					return PKCertificate.Decode(TsaCertificateBytes);
				}
				return null;
			}
			set {
				// Assigning null clears the stored bytes.
				TsaCertificateBytes = value?.EncodedValue;
			}
		}

		/// <summary>
		/// The entity is only added to the context, so the caller must call SaveChanges. Priority
		/// example: usable priorities 0, 1 and 4 give 5; an empty plan gives 0.
		/// </summary>
		public static TimestampRequester Create(ApplicationDbContext dbContext, TimestampPlan plan, string name, string url, string tsaPolicyId) {
			var requester = dbContext.TimestampRequesters.Create();
			requester.Id = Guid.NewGuid();
			requester.AuthenticationMethod = AuthenticationMethods.NoAuth;
			requester.Plan = plan;
			requester.Name = name;
			requester.Url = url;
			requester.TsaPolicyId = tsaPolicyId;
			requester.IsAvailable = true;
			requester.IsEnabled = true;
			if (plan.UsableRequesters.Any()) {
				requester.Priority = plan.UsableRequesters.Max(r => r.Priority) + 1;
			} else {
				requester.Priority = 0;
			}
			return dbContext.TimestampRequesters.Add(requester);
		}

		/// <summary>
		/// The returned timestamp is discarded; the useful effects are the certificate caching and
		/// the request record done inside GetTimestamp.
		/// </summary>
		public void MakeDummyRequest() {
			// we really just want to get the certificate used by the TSA, so let's make a dummy request using SHA-256
			if (DummyRequestDigest == null) {
				var digestAlg = DigestAlgorithm.SHA256;
				var digestValue = digestAlg.ComputeHash(System.Text.Encoding.UTF8.GetBytes("Hello TSA!"));
				DummyRequestDigest = new DigestAlgorithmAndValue(digestAlg, digestValue);
			}

			GetPkiRequester().GetTimestamp(DummyRequestDigest);
		}

		/// <summary>
		/// Uses its own context, so the instance held by the caller keeps its old
		/// TsaCertificateBytes.
		/// </summary>
		public static void CacheTsaCertificate(Guid id, PKCertificate certificate) {
			using (var dbContext = new ApplicationDbContext()) {
				var requester = dbContext.TimestampRequesters.Find(id);
				requester.TsaCertificate = certificate;
				dbContext.SaveChanges();
			}
		}

		public PkiRequester GetPkiRequester() {
			return new PkiRequester(this);
		}

		/// <summary>
		/// Keeps a reference to the entity and reads its settings on each call, so changes made to
		/// it take effect on the next request.
		/// </summary>
		public class PkiRequester : ITimestampRequester {
			private static readonly Logger logger = LogManager.GetCurrentClassLogger();

			private TimestampRequester Requester;

			public PkiRequester(TimestampRequester requester) {
				Requester = requester;
			}

			/// <summary>
			/// Underlying-client errors propagate after the attempt is recorded as failed. If
			/// caching throws after ts is set, the attempt is recorded as successful while the
			/// exception still propagates.
			/// </summary>
			public virtual CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest) {
				logger.Trace("GetTimestamp start " + digest.Algorithm.Name);
				try {
					CadesTimestamp ts = null;
					try {
						logger.Trace("Acquiring underlying requester");
						var requester = getUnderlyingRequester();
						logger.Trace("Acquiring timestamp");
						var sw = Stopwatch.StartNew();
						ts = requester.GetTimestamp(digest);
						logger.Trace("Elapsed time requesting timestamp: {0}", sw.Elapsed);
						// The first signer's certificate is the one compared with, and cached
						// over, the stored bytes.
						var tsaCert = ts.Signers.FirstOrDefault().SigningCertificate;
						if (Requester.TsaCertificateBytes == null || !Requester.TsaCertificateBytes.SequenceEqual(tsaCert.EncodedValue)) {
							logger.Trace($"Caching TSA certificate {Requester.Id}");
							TimestampRequester.CacheTsaCertificate(Requester.Id, tsaCert);
						}
					} finally {
						logger.Trace("Registering timestamp request on a independent transaction");
						// ts stays null when acquiring the client or the timestamp threw, which
						// marks the attempt failed.
						TimestampRequest.InsertDirect(Requester, digest, ts != null);
					}
					return ts;
				} finally {
					logger.Trace("GetTimestamp end " + digest.Algorithm.Name);
				}
			}

			/// <summary>
			/// Tsp chooses a client by AuthenticationMethod; Pda always uses the bearer token; any
			/// other protocol throws NotSupportedException.
			/// </summary>
			private ITimestampRequester getUnderlyingRequester() {
				switch (Requester.Protocol) {
					case TimestampProtocols.Tsp: {
						Melsano.Pki.TimestampRequester req;
						switch (Requester.AuthenticationMethod) {
							case AuthenticationMethods.NoAuth:
								req = new Melsano.Pki.TimestampRequester(new Uri(Requester.Url));
								break;
							case AuthenticationMethods.IcpBrasilCertificate:
								var mtlsUri = new Uri(Requester.Url);
								// Hosts in Global.SerproTimestampProtocolHostnames get a socket
								// client that takes the thumbprint and policy directly; returning
								// here skips the TsaPolicyId assignment below.
								if (useSerproProtocol(mtlsUri)) {
									return new SerproSocketTimestampRequester(mtlsUri.Host, Requester.AuthCertificateThumbprint, Requester.TsaPolicyId);
								} else {
									req = new Melsano.Pki.TimestampRequester(mtlsUri, Requester.AuthCertificate);
								}
								break;
							case AuthenticationMethods.UsernameAndPassword:
								var userUri = new Uri(Requester.Url);
								if (useSerproProtocol(userUri)) {
									// SERPRO doesn't accept HTTP Basic for tsp-consulta server, we need to go with OAuth bearer token

									var tokenProvider = OAuthTokenProviderManager.GetProvider(new Uri(Constants.SerproOAuthTokenEndpoint), Requester.Username, Requester.Password);
									// A token is requested from the provider on every GetTimestamp
									// call and then sent as a bearer value.
									var accessTokenVal = tokenProvider.GetAccessToken();

									req = new Melsano.Pki.TimestampRequester(userUri, accessTokenVal);
								} else {
									req = new Melsano.Pki.TimestampRequester(userUri, Requester.Username, Requester.Password);
								}
								break;
							case AuthenticationMethods.BearerToken:
								req = new Melsano.Pki.TimestampRequester(new Uri(Requester.Url), Requester.OAuthBearerToken);
								break;
							default:
								throw new Exception("Unknown authentication method " + Requester.AuthenticationMethod);
						};
						// An empty policy leaves the client's TsaPolicyId untouched.
						if (!string.IsNullOrEmpty(Requester.TsaPolicyId)) {
							req.TsaPolicyId = Requester.TsaPolicyId;
						}
						return req;
					}
					case TimestampProtocols.Pda: {
						return new PdaTimestampRequester(
							new Uri(Requester.Url), Requester.OAuthBearerToken);
					}
					default: {
						throw new NotSupportedException($"Timestamp protocol not supported: {Requester.Protocol}");
					}
				}
			}

			private static bool useSerproProtocol(Uri url) {
				// Entries are compared with the lowercased host, so they only match if written in
				// lowercase.
				var host = url.Host.ToLower();
				return Global.SerproTimestampProtocolHostnames.Any(h => h == host);
			}
		}
	}
}
