/*
 * Builds one process-wide certificate store when the type is first used and answers certificate
 * lookups from it. The static constructor creates the single instance and runs initialize, which
 * decodes the embedded ICP-Brasil trust anchors and CAs and reads the Windows Root and
 * CertificateAuthority stores for LocalMachine and CurrentUser. All of these go into one
 * MemoryCertificateStore, which is wrapped in a LinkedCertificateStore. Lookups go to that linked
 * store, and SetUserStore can replace it with one that also searches a caller's store. The trust
 * checks compare a certificate against the fixed ICP-Brasil or Windows root lists captured at
 * initialization.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Numerics;
using System.Collections.Generic;

using StoreName = System.Security.Cryptography.X509Certificates.StoreName;
using StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation;

namespace Melsano.Pki.Stores {

	/// <summary>
	/// A store of core certificates: ICP-Brasil trust anchors, ICP-Brasil CAs, and Windows built-in trust anchors and CAs.
	/// </summary>
	internal class CoreCertificateStore : ICertificateStore {

		/// <summary>
		/// The only CoreCertificateStore instance.
		/// </summary>
		private static CoreCertificateStore instance;

		/// <summary>
		/// The only CoreCertificateStore instance.
		/// </summary>
		public static CoreCertificateStore Instance {
			// Any access to this property first triggers the static constructor, which sets the
			// field and runs initialize before returning. Outside callers therefore always get a
			// fully loaded instance. If the static constructor threw, the type fails to initialize
			// and every later access throws instead.
			get { return instance; }
		}

		/// <summary>
		/// Underlying object used for synchronization
		/// </summary>
		private object syncRoot;

		/// <summary>
		/// List of ICP-Brasil trust anchors
		/// </summary>
		private List<PKCertificate> icpBrasilRoots;

		/// <summary>
		/// List of Windows trust anchors
		/// </summary>
		private List<PKCertificate> windowsRoots;

		/// <summary>
		/// Store linking the following store types: icpbrasil, windows, user
		/// </summary>
		private LinkedCertificateStore store;

		/// <summary>
		/// Store containing ICP-Brasil and Windows certificates previously read.
		/// </summary>
		private MemoryCertificateStore privateStore;

		/// <summary>
		/// Set once in initialize from getGovBRRoot. It lives outside icpBrasilRoots and is not
		/// passed to privateStore by initialize, so IsRootTrustedOnIcpBrasil and the lookup methods
		/// do not consult this field; it is reached only through GovBRRoot.
		/// </summary>
		private PKCertificate govBRRoot;

		/// <summary>
		/// Set once in initialize from getParaguayRoot. It is not added to privateStore or to
		/// either trust list, so it is only exposed through ParaguayRoot and plays no part in
		/// GetCertificate, GetCertificates or the IsRootTrusted checks.
		/// </summary>
		private PKCertificate paraguayRoot;

		/// <summary>
		/// Trust anchor for GOV.BR.
		/// </summary>
		internal PKCertificate GovBRRoot {
			// Outside the static constructor this is non-null, because initialize assigns it
			// before the constructor returns.
			get { return govBRRoot; }
		}

		/// <summary>
		/// Called only from initialize, so the value is fixed for the life of the process once type
		/// initialization completes.
		/// </summary>
		private void SetGovBRRoot(PKCertificate govBRRoot) {
			this.govBRRoot = govBRRoot;
		}

		/// <summary>
		/// Trust anchor for Paraguay.
		/// </summary>
		internal PKCertificate ParaguayRoot {
			// Like GovBRRoot, this is assigned during initialize and does not change afterwards.
			get { return paraguayRoot; }
		}

		/// <summary>
		/// Called only from initialize; nothing in this class changes the Paraguay root later.
		/// </summary>
		private void SetParaguayRoot(PKCertificate paraguayRoot) {
			this.paraguayRoot = paraguayRoot;
		}

		/// <summary>
		/// Static initializer.
		/// </summary>
		static CoreCertificateStore() {
			// The instance is published before initialize runs, so Instance is already non-null
			// while loading happens. The private constructor only creates syncRoot; every
			// certificate list is filled by initialize.
			SetInstance(new CoreCertificateStore());
			// Everything is loaded here, once. Certificates added to the Windows stores later are
			// not seen, because privateStore is never rebuilt. Decode failures of embedded
			// certificates are not caught anywhere on this path, so they would abort type
			// initialization.
			Instance.initialize();
		}

		/// <summary>
		/// Sets the singleton instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		private static void SetInstance(CoreCertificateStore instance) {
			// The static field is written only here, and SetInstance is called only from the
			// static constructor, so exactly one instance exists.
			CoreCertificateStore.instance = instance;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		private CoreCertificateStore() {
			// syncRoot must exist before SetUserStore can lock on it. Creating it in the
			// constructor guarantees that for the single instance.
			this.syncRoot = new object();
		}

		/// <summary>
		/// If the passed certificate store is null, returns the core store.
		/// If the passed store is a void the passed store is returned.
		/// If the passed store contains the core store the passed
		/// store is returned. Otherwise a linked store containing the
		/// core store and the passed store is returned.
		/// </summary>
		/// <param name="store">The store passed</param>
		/// <returns>The resulting store</returns>
		public static ICertificateStore GetCoreOrLinkedWithCore(ICertificateStore store) {
			// A null argument yields the singleton itself rather than a linked store, so the
			// caller gets exactly the core certificates.
			if (store == null) {
				return Instance;
			} else if (store is VoidCertificateStore) {
				// A VoidCertificateStore is passed back unchanged, so the core certificates are
				// deliberately not attached to it.
				return store;
			} else if (store is LinkedCertificateStore) {
				// Avoids wrapping the core store twice: a linked store that reports ContainsCore
				// is returned as is. Returning a linked store that already includes the core is
				// why feeding this method's own output back in does not nest it again.
				if (((LinkedCertificateStore) store).ContainsCore) {
					return store;
				}
			}
			// Any other store, including a linked store without the core, is combined with
			// Instance listed first. Example: a caller's memory store M yields Linked{Instance,
			// M}, and a lookup consults the core before M in whatever order LinkedCertificateStore
			// applies to its array.
			return new LinkedCertificateStore(new ICertificateStore[] { Instance, store });
		}

		/// <summary>
		/// Initializes trust sources.
		/// </summary>
		private void initialize() {
			// The six embedded ICP-Brasil roots are decoded fresh here and kept in this list for
			// IsRootTrustedOnIcpBrasil.
			icpBrasilRoots = getIcpBrasilRoots();
			// Reads the machine and then the user Root store. Read errors are logged and skipped,
			// so this list can be partial or empty without failing initialization.
			windowsRoots = getWindowsRoots();
			// The GOV.BR and Paraguay roots are stored in fields only; neither is added to
			// privateStore below.
			SetGovBRRoot(getGovBRRoot());
			SetParaguayRoot(getParaguayRoot());

			// privateStore gathers every certificate loaded at startup and is never replaced, so
			// every linked store built later still starts with it.
			privateStore = new MemoryCertificateStore();

			// Add order is ICP-Brasil roots, Windows roots, ICP-Brasil CAs, then Windows CAs. The
			// roots are the same list objects used by the trust checks, while the CA lists are
			// built only for this store and kept nowhere else.
			privateStore.AddRange(icpBrasilRoots);
			privateStore.AddRange(windowsRoots);
			// getIcpBrasilCAs decodes its entries without catching errors, so one undecodable
			// entry stops the whole initialization rather than being skipped like Windows
			// certificates.
			privateStore.AddRange(getIcpBrasilCAs());
			// Windows CA certificates are read with the same per-certificate error handling as the
			// roots, so failures here only reduce what is added.
			privateStore.AddRange(getWindowsCAs());
			// Until SetUserStore is called, lookups search only privateStore through this
			// single-member linked store.
			store = new LinkedCertificateStore(new ICertificateStore[] { privateStore });
		}

		/// <summary>
		/// Trust anchor: ICP-Brasil v0.
		/// </summary>
		public static PKCertificate GetIcpBrasilRootV0() {
			// Each call decodes the embedded Base64 text again, so every call yields a newly
			// decoded object. Because this is a static member, calling it before any other use of
			// the class first triggers the static constructor and its full loading, including
			// Windows store reads. Convert.FromBase64String throws FormatException on malformed
			// text.
			return PKCertificate.Decode(Convert.FromBase64String(
				"MIIF8TCCA9mgAwIBAgIBOzANBgkqhkiG" +
				"9w0BAQUFADCBlTELMAkGA1UEBhMCQlIx" +
				"FDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7" +
				"BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVj" +
				"ZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAt" +
				"IFJGQjEpMCcGA1UECxMgQXV0b3JpZGFk" +
				"ZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBB" +
				"TkNFRIyAcrAgnkzVQcExCUAeSr8kHAHX" +
				"Rk/ANKvTMGCNZKRHTDiLYU2P9FU5irMg" +
				"73Bk2u4wPfyl3gA1mG9V2PGRXRjIvI22" +
				"ujX529rRxdSNf9Cg8LTh18WZ0xDouGsp" +
				"thRWwfdvOu4qNQtcTe+lhVh4seYVeUD6" +
				"zdZQfvkQdl0pub6zJYBUBpIz2L10uC6A" +
				"Veu/2j/FVrUDHgJL9LT9QvBSrkEvWOiy" +
				"jj7kJhcWnoNRllpkgJFVW7aFuFSpLwe8" +
				"ogfI3SSi3JcPgX8z3QXKXz8iBBxQM3Wf" +
				"JP0TfOfBLjxhcLm75RK078OGyCLHLfUQ" +
				"jQaPOj0XtWzk5jkc41a4WDYzGr/S3rdu" +
				"iYloJsMCAwEAAaOCAW0wggFpMA8GA1Ud" +
				"EwEB/wQFMAMBAf8wgcYGA1UdIASBvjCB" +
				"uzCBuAYGYEwBAgEbADCBrTAvBggrBgEF" +
				"BQcCARYjaHR0cDovL3d3dy5pY3BicmFz" +
				"aWwuZ292LmJyL2RwY2FjLnBkZjB6Bggr" +
				"BgEFBQcCAjBuGmxPIHVzbyBkbyBjZXJ0" +
				"aWZpY2FkbyBlbSBhcGxpY2HDp8OjbyBk" +
				"ZXRlcm1pbmFkYSBwb3IgbGVpLCBjb25m" +
				"b3JtZSBkaXNwb3Qgbm8gc2V1IERQQy4w" +
				"HQYDVR0OBBYEFL0vyo+XrOhS6NbEpmPB" +
				"qUYIZZ6RMA4GA1UdDwEB/wQEAwIBBjAT" +
				"BgNVHSUEDDAKBggrBgEFBQcDAzANBgkq" +
				"hkiG9w0BAQUFAAOCAgEAIN1pMeLmkbmV" +
				"jvAWtPD+c88Q6wdJ+wG5R+sx2//kJWPu" +
				"t3pewDVI+7BZ+8NCY+4elkFT1UD/xrw5" +
				"d/IAf7vC4mEmIMcE3G1Dj8hxPFPZ0fPS" +
				"7FtjFynFA3tAK/OnuuVSOqwL+prSAkhY" +
				"gfkaROevk1mab6JG2IHJ14hAVrWcLUw1" +
				"HBtO4RglExcqCHKXcD/BOA0ZqkwT3eew" +
				"7fQ/eSTm9G/DE/tiRZa3iYHPSyAkBT+u" +
				"RmCUsc/VifCABD/WG2o12Udf6hJOij1P" +
				"olqBS69ss5SJwxOWNcK34e4+pNxZuo7j" +
				"r+S+nWmEI8dftSZg2yMj+EX5UoDTunyN" +
				"ykcZUisARtLCA7RSwDyhxvgou+5r8AF0" +
				"60fg8xSX4VUtY7ON6Ny81khm8TgYfkUP" +
				"APdRA1NZVLCK9ALqZpYxI/DJqCh3morZ" +
				"8SXK6zUZMnXY2mnQaHMV32A8QSSML1ZQ" +
				"IT0OkdImUdPKr67sVSq49uqGIk8ucnOP" +
				"d21PCpMh892N/pwifsHbjl96atvnjjzw" +
				"fxzaa21N2UsaiqSF54aDp8+O7+JjqyPU" +
				"dCllzpzoINoSbbbMDWmHJIDQAE1vF67w" +
				"EZF9i7P9zxHLhLYDOvWyVjQqwua8xkrb" +
				"GkYMb1Ogp6xQoBgOr9DW/JxCm0/0SXCb" +
				"gUQ="));
		}

		/// <summary>
		/// Trust anchor: ICP-Brasil v1.
		/// </summary>
		public static PKCertificate GetIcpBrasilRootV1() {
			// Same pattern as the v0 root: the string pieces are joined at compile time into one
			// Base64 constant, which is converted to bytes and decoded on every call.
			return PKCertificate.Decode(Convert.FromBase64String(
				"MIIF6DCCA9CgAwIBAgIBATANBgkqhkiG" +
				"9w0BAQUFADB8MQswCQYDVQQGEwJCUjET" +
				"MBEGA1UEChMKSUNQLUJyYXNpbDEpMCcG" +
				"A1UECxMgSW5zdGl0dXRvIE5hY2lvbmFs" +
				"IGRlIFRlY25vbG9naWEgZGEgSW5mb3Jt" +
				"YWNhbzEeMBwGA1UECxMVQ2VydGlmaWNh" +
				"Y2FvIEV4dGVybmEgdjKAMtkMuFDcOU8v" +
				"T128oDf3Hkf9G0s9TF9SFm0J4a00C9Gf" +
				"yMxJ9QgUafhgPTv/XkmTIfr5/MgWx1kY" +
				"jVrcu7QpKwDt4BP7CPwFoCDabm1/5lDj" +
				"d1ayMFahe0vREdu0K8LBauqeVg8J+f9L" +
				"jxsiTxSGTehh6Uy4M8YtbyN2l6/CW2Ho" +
				"Lf8BHEocI/Zz7XogxoCIUVMPMnlrj0vS" +
				"VL3wlKQdhXEy7dYGP9YTF3XwfkiGSVHo" +
				"+OuvJWxJs1t0+tLk9Fcbk4wRQpw8/kKX" +
				"myh17UhqPVikY9VrU8qOZaBvMGWZyLyc" +
				"rlHbNvSoBw6mj9GkwhN1cFLUYIHKSDAU" +
				"BgorBgEEAYHeAQEAFgwwMDAwMDAxNTcC" +
				"AQEWa2h0dHA6Ly93d3cuaWNwLWJyYXNp" +
				"bC5nb3YuYnIvcmVwb3NpdG9yaW8vZHBj" +
				"L2F1dG9yaWRhZGVzL0RQQy1BQy1DQUlU" +
				"LXYyLnBkZjAdBgNVHQ4EFgQUwOdGV2gq" +
				"ROvAL8ycoSidTX1zlgwwDgYDVR0PAQH/" +
				"BAQDAgEGMBMGA1UdJQQMMAoGCCsGAQUF" +
				"BwMDMCcGA1UdEQQgMB6kHDAaMRgwFgYD" +
				"VQQDDA9BQyBJTkZPUkVEIHYyMBgGA1Ud" +
				"IAQRMA8wDQYLKwYBBAGB3gEBABYwDQYJ" +
				"KoZIhvcNAQEFBQADggIBAF2vOeGqzg8V" +
				"8O7nl7ZMbMJ36N/vBkb9YZm5iR4qpLaw" +
				"JYlw+CIpHkFQ7Hx+LCeMv88M5YNokibw" +
				"11u5YCAEBEY0MXDpEwQN3epBtwIdzxCh" +
				"Alf57FtoW2FP4sJ5t8BP9Tws7VDTwUyw" +
				"VPA0aLYus3+jGMF4H/xGEo2R/kAeyL+O" +
				"caBfsfSyZ2+OoGW9wzf4/MkwwcYx9JwE" +
				"5MsS7Nsn6nMiukTgjxra/9+H2WM8EhKt" +
				"F7xLrPt8uEZS7ptVT1K43a/zV7OauCIp" +
				"Hn04QbcY88FXrZY8PBbKRTjsYyELAr1k" +
				"MZpI287fnyd5KuQQRVpp4nHqmxrQZi8G" +
				"YcqFl8gSUAAXZQPU11cf7+dGSAlhL+oq" +
				"kd4CW7ER4//HuGIDMl22MkaW9VTuc2fB" +
				"Rgs8AL/dD6Ev7HYyWem3K2IOsxeE+n8X" +
				"AONY+79lAOQGME+XuJu1oYWn8YkyIAMp" +
				"pra8m1hvZJLiwWy1dhCvIk9WRxZN1Th0" +
				"1HYz0uUhbTV0LNx46BEYu6mWZCVbGFzf" +
				"FmkNpE6w2rrlbPlrctdlm8eIsxr0J81L" +
				"sVMpWJvc1OBq9a2Xkr8a8OUqdVpWIwww" +
				"Wgu9mAdc7VF/objST5hJtn8F+yU4x6QW" +
				"CW4QO/PgbC+xnDWOy08TfaO+eRWvRcUf" +
				"5CdzMw0JLD2+NQPA"));
		}

		/// <summary>
		/// Trust anchor: ICP-Brasil v2.
		/// </summary>
		public static PKCertificate GetIcpBrasilRootV2() {
			// Decoded on each call. Called from getIcpBrasilRoots, whose returned list is both
			// stored for the trust check and added to privateStore.
			return PKCertificate.Decode(Convert.FromBase64String(
				"MIIF+TCCBOGgAwIBAgIBATANBgkqhkiG" +
				"9w0BAQsFADCBlTELMAkGA1UEBhMCQlIx" +
				"EzARBgNVBAoTCklDUC1CcmFzaWwxPTA7" +
				"BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVj" +
				"ZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAt" +
				"IFJGQjEpMCcGA1UECxMgQXV0b3JpZGFk" +
				"ZSBDZXJ0aWZpY2Fkb3JhIFJhaXogdjKA" +
				"MtkMuFDcOU8vT128oDf3Hkf9G0s9TF9S" +
				"Fm0J4a00C9GfyMxJ9QgUafhgPTv/XkmT" +
				"Ifr5/MgWx1kYjVrcu7QpKwDt4BP7CPwF" +
				"oCDabm1/5lDjd1ayMFahe0vREdu0K8LB" +
				"auqeVg8J+f9LjxsiTxSGTehh6Uy4M8Yt" +
				"byN2l6/CW2HoLf8BHEocI/Zz7XogxoCI" +
				"UVMPMnlrj0vSVL3wlKQdhXEy7dYGP9YT" +
				"F3XwfkiGSVHo+OuvJWxJs1t0+tLk9Fcb" +
				"k4wRQpw8/kKXmyh17UhqPVikY9VrU8qO" +
				"ZaBvMGWZyLycrlHbNvSoBw6mj9GkwhN1" +
				"cFLUYIHKSDAUBgorBgEEAYHeAQEAFgww" +
				"MDAwMDAxNjYCAQEWa2h0dHA6Ly93d3cu" +
				"aWNwLWJyYXNpbC5nb3YuYnIvcmVwb3Np" +
				"dG9yaW8vZHBjL2F1dG9yaWRhZGVzL0RQ" +
				"Qy1BQy1SYWl6LXYyLnBkZjAdBgNVHQ4E" +
				"FgQUu3VfXyNsCw2XzyF8pP26GcfRYDEw" +
				"DgYDVR0PAQH/BAQDAgEGMBMGA1UdJQQM" +
				"MAoGCCsGAQUFBwMDMCcGA1UdEQQgMB6k" +
				"HDAaMRgwFgYDVQQDDA9BQyBSQUlaIHYy" +
				"IHYyMBgGA1UdIAQRMA8wDQYLKwYBBAGB" +
				"3gEBABYwDQYJKoZIhvcNAQEFBQADggIB" +
				"AEnebsgJhXI6BvQ5tUhmez87sMnxXrFb" +
				"NU9w0j+qGMc9j1RXsTc7DIfC2sP4xKkq" +
				"1/XfqofyrXVrqJpcNWOn7JXtHj8FXYp3" +
				"sDxHS5k9XnDUlfKEbaHqd574+3y3ZTrU" +
				"npzxF3WAWEy7pczQ6x9zfamf1CI88p4S" +
				"TljvSWJ4lRPSeo/nUfTsf4ninp7wUcnM" +
				"IA1efVzZ5+5Lyyrjq3gtAUypY+tyQ5Dl" +
				"Ot+HHHLO7pJDTjmUyW2DzPapLH83tXnZ" +
				"vD7LDE728l/sm5V0O8beR7YAxVJX3Vbn" +
				"J8LMhYGKSetq8xwBK82xVkT49jkMq0VP" +
				"pMmaJVnAnWICD75yEmX//WfHsJj7jLBe" +
				"DufRpMB7Gsl0iS878MSXQg2v4sHwPSVj" +
				"FXKxak2zllM7NxyBhsnNlDlUFkIfrDS+" +
				"UAHW7KG4lQwoKy5rHaP2dI6KByxvoqO3" +
				"L43SIiII3/uRGMuM+lWk1ZEvBHjOJsbC" +
				"6fpEfsBY68kd8+6O84JzD7GFSJokczJC" +
				"uPTZ9PQNCkgTCSkIxMwlFH+XpqTn2r2Q" +
				"ysNshPaGS4WeIFub3nq/Z/US6QtEEFvG" +
				"BmY5OpqaoPRqN2y0SjMr3Sv4RZvVEWNe" +
				"eK5bMRDOh4WXzaBqn3IOqJ+RIgAcf2RZ" +
				"2zfLpr1U9VnKr9CRnn+47qUu8incmg6j" +
				"MfX0HxLL9+XL"));
		}

		/// <summary>
		/// Trust anchor: ICP-Brasil v5.
		/// </summary>
		public static PKCertificate GetIcpBrasilRootV5() {
			// Same decode-per-call pattern. An exception from Convert or Decode here propagates to
			// the caller, and through getIcpBrasilRoots into the static constructor.
			return PKCertificate.Decode(Convert.FromBase64String(
				"MIIFbDCCA1SgAwIBAgIBATANBgkqhkiG" +
				"9w0BAQsFADBcMQswCQYDVQQGEwJCUjET" +
				"MBEGA1UEChMKSUNQLUJyYXNpbDE2MDQG" +
				"A1UECxMtU2VjcmV0YXJpYSBkZSBHZXN0" +
				"YW8gZSBDb250ZXh0byBFbGV0cm9uaWNv" +
				"MA0GA1UEAxMGUkFJWiB2NTAeFw0yMzA3" +
				"MTExMzI3NTBaFw0zOTExMTEwMDM2NDJa" +
				"MFYxCzAJBgNVBAYTAkJSMRMwEQYDVQQK" +
				"EwpJQ1AtQnJhc2lsMTAwLgYDVQQLEydT" +
				"ZWNyZXRhcmlhIGRlIEdlc3RhbyBlIENv" +
				"bnRleHRvIEVsZXRyb25pY28wggEiMA0G" +
				"CSqGSIb3DQEBAQUAA4IBDwAwggEKAoIB" +
				"AQCvq0MTqlJ3cdUV+FPbewsAT7MUEnsv" +
				"zPgaA2t/2iB2rZLFRHXQO9iLzJQjA4tW" +
				"qoQf6P8FcHdfNAL0zm9r8r2FSEFZLjz1" +
				"Y1Zg3aqIlT9OFOdlZujFJnpeELBEf92F" +
				"WZMvuZ495SsLnRpcE88WP3the6wwbB4g" +
				"zAR8NtZr+1gX1A5Au6V+det+a5lQopOO" +
				"qCsqVcONHwy6zJYZK6k1ex7/ZcUi7/l7" +
				"mxx37qyf5L1xOZti02MzdFVhQlIrLZsD" +
				"tM4okVioin/07k9I5nU9lYnxOyBkS6Pe" +
				"QddZyuSLaBqMzM2JD1VdiDjOWPgH/MU1" +
				"+PgVj6BXIgUmDnJbAgMBAAGjggEtMIIB" +
				"KTAQBgorBgEEAYN/AgEBBAIFADAnBgNV" +
				"HREEIDAepBwwGjEYMBYGA1UEAwwPQVMg" +
				"UkFJWiB2NSBHb3ZCUjAdBgNVHQ4EFgQU" +
				"RvRGaV7Lkpa6MWQaSrvD4KE8ejIwHwYD" +
				"VR0jBBgwFoAUu3VfXyNsCw2XzyF8pP26" +
				"GcfRYDEwEgYDVR0TAQH/BAgwBgEB/wIB" +
				"ADAOBgNVHQ8BAf8EBAMCAQYwEwYDVR0l" +
				"BAwwCgYIKwYBBQUHAwgwMwYDVR0gBCww" +
				"KjAoBgZgTAECAQcwHjAcBggrBgEFBQcC" +
				"ARYQaHR0cDovL3d3dy5pdGkuZ292LmJy" +
				"MA0GCSqGSIb3DQEBCwUAA4ICAQB5travI9dN" +
				"hCW3ukYoayDbszdHCbHf+Xu/MjYTZQv5UiT+" +
				"hxP/jp/IKkJ4QA5oXvqFx/EQk+ytbx+AqRHN" +
				"AUIlTOzulRbb0kuII+xoiiQI6oeUmQjbaD86" +
				"QTkyddPg8AlQ3aEY17H6AkCSwQYDcbDUzOoR" +
				"px5k4Uqv9tsd0q1jWjElHT2w+ACDaMi14va8" +
				"sbzbgXDz7Ed9b1+VxpzHDj77LvTr2WOgkFM2" +
				"q34KL+rWyE+jzq1HT42ILKdN9+Tx/BhX0BVY" +
				"e98nuI4v4SqD9QVcsTQ644L8FcKpMG5bDyZG" +
				"BizOHNrwUz1gpXXR5MjvtkH28t3toMAYEYBb" +
				"tZ0b4TZiZTdK70mImd5PQfy4DNd7qeTf9z+t" +
				"nwiyNycJ/empIGFk7D/ioDsGoUUwgjpWsEGY" +
				"6nOLH+rFGP6n8dZx3PLbhKTckhFC5zkimQS6" +
				"3mjxo98+AjxjeLEc7139o8JNrFAAEINLgK0J" +
				"XTJNNBK8WCSCCerkSlAfmtlHPVR3aJpcw0CI" +
				"Q5jfsP1A9+63L7mZ6uWnDs2VZsZl4JsKROV/" +
				"cVKBWIpjNGbn3I4SdZMWw0CfeoF/KqMObaw1" +
				"GZKastzbwbyCJF5xjDeSLjiO/X0iuhwq76i9" +
				"NfqnQ2vIgIig3Pvw/hdD+HK1/p6LrKPytgMr" +
				"ww=="));
		}

		/// <summary>
		/// Trust anchor: ICP-Brasil v10.
		/// </summary>
		public static PKCertificate GetIcpBrasilRootV10() {
			// Decoded on every call, like the other root getters. Equality with the copy held in
			// icpBrasilRoots depends on PKCertificate.Equals, not on object identity.
			return PKCertificate.Decode(Convert.FromBase64String(
				"MIIFxDCCA6ygAwIBAgIUOoiwLniYx1IR" +
				"W1JAXQfLfTFgGzkwDQYJKoZIhvcNAQEL" +
				"BQAwgYYxCzAJBgNVBAYTAkJSMRMwEQYD" +
				"VQQKEwpJQ1AtQnJhc2lsMS0wKwYDVQQL" +
				"EyRTZWNyZXRhcmlhIGRlIFByaW1laXJh" +
				"IEluc3RhbmNpYTEsMCoGA1UEAxMjQXV0" +
				"b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJh" +
				"aXogdjEwHhcNMTkwMzI2MTMwNDAxWhcN" +
				"MzkxMTExMDE0ODU1WjBmMQswCQYDVQQG" +
				"EwJCUjETMBEGA1UEChMKSUNQLUJyYXNp" +
				"bDE+MDwGA1UECxM1U2VjcmV0YXJpYSBk" +
				"ZSBQcmltZWlyYSBJbnN0YW5jaWEgZG8g" +
				"SVRJMQ0wCwYDVQQDEwR2MTAwggEiMA0G" +
				"CSqGSIb3DQEBAQUAA4IBDwAwggEKAoIB" +
				"AQDu1t3GBywVbo9q2EHGA8yOKezS9qrC" +
				"9VI+78MtBiNhdUDIwGHE41oGFoUxdFM+" +
				"X1mnnemGUHss31lDDSNXPKGFDWJTVcKy" +
				"GO8venWkocePuGA9iMKu13bGniKxqlPh" +
				"Lc9RSIJWk3n6zwqmZEB8xD6JT75KxDFb" +
				"eEiwichZ0D8/rJcVKFUqt5KqbJkt9c93" +
				"Kn5NsI8gavJBalnUxpe+H8dNS5GxTNOv" +
				"N0kses2Bl8Kr0Bi3ygWuMeChT1M6j73p" +
				"dZu1uULpKkvVWFaoLIH+9h9FaylDUyUe" +
				"TWiT3vozZc/TvbTCd2+FHCDo90yIgQWY" +
				"cWZSvAZepKv/yeBfZyONAgMBAAGjggEV" +
				"MIIBETASBgNVHRMBAf8ECDAGAQH/AgEA" +
				"MBMGA1UdJQQMMAoGCCsGAQUFBwMDMBAG" +
				"CisGAQQBg3wBAQEEAgUAMA4GA1UdDwEB" +
				"/wQEAwIBBjApBgNVHREEIjAgpB4wHDEa" +
				"MBgGA1UEAwwRVklJIHYxMCBBQyBSQUla" +
				"MB0GA1UdDgQWBBSfgrBKMb7UJUKmmZuK" +
				"FAoEO/vLyDAfBgNVHSMEGDAWgBTXsctN" +
				"F6ACB0uKsppZzaqRGEVsXjAPBgorBgEE" +
				"AYN8AQEBBAEAMA0GCSqGSIb3DQEBCwUA" +
				"A4ICAQAFxWQmgim/Xpef5iNeHDB1rNOf" +
				"WhSpjAOEmXz5CF+T3qvKTS+HWJTUYQlc" +
				"9yMENwoKJmHJo3htSBEWehj9un7ItH9k" +
				"V3VS5LnJkKg1M/fyRq+3qXgk8caEBkC2" +
				"FSDa/nzFTxwNdXivWyzH4ZzSByr9Vp/E" +
				"nmGRaiB2zDOeT/R6Tc99m0FDHCbtiyBR" +
				"gxJg8JA+drAEeRBae4ayIOJs0eZGHCFl" +
				"2EtgvTCoVGfAFhYX+oBHde5MtRqvV883" +
				"tRqNWyMWoh6q4DUYqjf7y3k0I6zVjtCf" +
				"y1oA1H1TMj7DSBJzeHtyabP3xuR5Ss+K" +
				"9rynMGTg0uzs/6Qz5mklV4/IblXqH5XU" +
				"k5lclC9I5bD1wHtHnQuPCj2QxsYyLxZS" +
				"9j7he422spSHP0A/hLnetixoJIizv9Th" +
				"1Ne/YqPgjEU5E/KqOWQ7E6KMOLJMqXP2" +
				"Vl4tMlN7hQ2J4T4tsdxtaIK4Etgv0kMk" +
				"8Jhsc2h7lUVxuT9GQD0odXMBpv4xndYK" +
				"Im7tzJoplRXFWNC/SH7aueldShv2Wahr" +
				"PtW0+A2trrQeAg9vIINhh0dKxypwb3FG" +
				"2ySwIAAOzz+2BA83S9ioSYjPyUapvdA3" +
				"GnT9Bl3b6VSCwvFSD0AA6eCa30sY6Giw" +
				"LOw1n1CpjSJ1mZ5/BioHETjdbg=="));
		}

		/// <summary>
		/// Trust anchor: ICP-Brasil v12.
		/// </summary>
		public static PKCertificate GetIcpBrasilRootV12() {
			// Last of the six root getters listed in getIcpBrasilRoots. Errors are not handled
			// here, so a decode failure reaches whichever caller triggered it.
			return PKCertificate.Decode(Convert.FromBase64String(
				"MIIFlzCCA3+gAwIBAgIUVJ2Rcx18RHPX" +
				"NiA7X3eW8a6oOjkwDQYJKoZIhvcNAQEL" +
				"BQAwgYIxCzAJBgNVBAYTAkJSMRMwEQYD" +
				"VQQKEwpJQ1AtQnJhc2lsMSwwKgYDVQQL" +
				"EyNBdXRvcmlkYWRlIENlcnRpZmljYWRv" +
				"cmEgUmFpeiB2MTErMCkGA1UEAxMiQXV0" +
				"b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIEFU" +
				"IHYxMB4XDTIzMDIyODIxNTAzOVoXDTM5" +
				"MTExMTAzMDU1OFowfDELMAkGA1UEBhMC" +
				"QlIxEzARBgNVBAoTCklDUC1CcmFzaWwx" +
				"NTAzBgNVBAsTLFNlY3JldGFyaWEgZGUg" +
				"VGVjbm9sb2dpYSBkYSBJbmZvcm1hY2Fv" +
				"MRowGAYDVQQDExFBQyBSQUlaIEJyYXNp" +
				"bCB2NDBZMBMGByqGSM49AgEGCCqBHM9V" +
				"AYItA0IABLh3YPakv18+TUAJSSZZBajh" +
				"4kObLYeQJa2UGWjDPWyXB7wGP5x+IKfm" +
				"8QNSu+eK/ZkQkvZHzW5EB4aC0Sh0OeOj" +
				"ggFjMIIBXzAPBgNVHRMBAf8EBTADAQH/" +
				"MB8GA1UdIwQYMBaAFIF37jyuFj8M96Qj" +
				"JtceMX7VXB/QMB0GA1UdDgQWBBQI63+H" +
				"nhUTAld3jrJ1BRzxl52tfTAfBgNVHTsB" +
				"Af8EFTATMBEGCysGAQQBgakYgeDIFgEw" +
				"CwYJYIZIAWUDBAIMMA4GA1UdDwEB/wQE" +
				"AwIB/jARBgorBgEEAYKaAQEDAQQDAwEA" +
				"MA4GCisGAQQBgqFgXwQEMAIFADAkBgor" +
				"BgEEAYN8AQIBBBYwFAwSQUMgUmFpeiBC" +
				"cmFzaWwgdjQwEAYDVR0gBAkwBzAFBgNg" +
				"TAEHMEkGA1UdHgEB/wQ/MD2gOzA8hjpo" +
				"dHRwOi8vcmVwb3NpdG9yaW8ucmFpei5n" +
				"b3YuYnIvbGNyL3JhaXp2NC9sY3IuY3Js" +
				"MIH1BggrBgEFBQcBAQSB6DCB5TArBggr" +
				"BgEFBQcwAYYfaHR0cDovL29jc3AucmFp" +
				"ei5nb3YuYnIvb2NzcDBxBggrBgEFBQcw" +
				"AoZlaHR0cDovL3JlcG9zaXRvcmlvLnJh" +
				"aXouZ292LmJyL2NtL3JhaXp2NC9hY3Jh" +
				"aXp2NC9hY3JhaXp2NC5wN2M/dmVyc2lv" +
				"bj1jdXJyZW50LnA3YzANBgkqhkiG9w0B" +
				"AQsFAAOCAgEAcBxbjfp73lzykP50VhiY" +
				"kwzGlMFVo/uAnCbxisq1UocIB2Dqh97l" +
				"I0NE5k1awHHJZmb8IVlKx/IEIIrcvJNn" +
				"bYzAEAlXFfeWunGr9PBBy24CbrK9ERbZ" +
				"hqdPCrTRJLJ7B9GM7YtQtOkyG9iD1Es5" +
				"5404Hc/O6IsSa/Bbw1LP7I3+AgTkxD9k" +
				"hKMcAgzZsUNerLmM8IkmGKqezCpFCRQJ" +
				"Kc8AVY7bXQJA+1OpGze3r1UQ1LzO9Cyz" +
				"LhtPNA/2ThNgB9hCPGPi9x95Oz4vGpDa" +
				"MHS5M77piQqgECHWe/GmDJlwzzgt7vFQ" +
				"1R9zlCDMvjAwjJM882d3nxtEctmo8y5h" +
				"w6UsLw9NjINp7MMB+1QOeRPAFWDLHvQv" +
				"KmpQ99+Ksk7P9pXvlN/NPs/8w+XimCZ3" +
				"94sImfvQTMc8qaNnlPhrBJFs6uNCPmEx" +
				"/OjNRN//ceZHnH4VuxCR7NHwH9ZKTOA5" +
				"AjE0GtF8xgOUy1+nPZI35uq3+i7dFkXj" +
				"RQUbjDA1O6+sjrtm6RrRZEBh1TzbnFRH" +
				"lZmC6tyXrUELP3G2Fdg2YRArIuY31P5u" +
				"Gxvwzn+aiyH8PzLAJrm789cnma+vjZP/" +
				"a7qOMoC4NlFOS7eqXEthLHVpzIlmVIOZ" +
				"1jhBbzXBzZThX9d/z7j6yasn1NJsrCXK" +
				"rotfYhaRSqOFBK4iJco="));
		}

		/// <summary>
		/// Create a list containing the ICP-Brasil trust anchors.
		/// </summary>
		/// <returns>The list of ICP-Brasil trust anchors.</returns>
		private static List<PKCertificate> getIcpBrasilRoots() {
			// The order v0, v1, v2, v5, v10, v12 sets the order in which IsRootTrustedOnIcpBrasil
			// scans the list and in which the roots are added to privateStore. A root added here
			// becomes both trusted by that check and searchable through the lookup methods.
			return new List<PKCertificate> { GetIcpBrasilRootV0(), GetIcpBrasilRootV1(), GetIcpBrasilRootV2(), GetIcpBrasilRootV5(), GetIcpBrasilRootV10(), GetIcpBrasilRootV12() };
		}

		/// <summary>
		/// Create a list containing some ICP-Brasil CAs.
		/// </summary>
		/// <returns>The list of ICP-Brasil CAs.</returns>
		private static List<PKCertificate> getIcpBrasilCAs() {
			// Built only for privateStore: no field keeps this list, so these CAs help lookups but
			// never count as trusted roots.
			var icpBrasilCAs = new List<PKCertificate>();

			// Each entry follows the same pattern: Base64 text to bytes, then decode, then append.
			// There is no try/catch, so any entry that fails to convert or decode aborts this
			// method and, through initialize, the type's initialization.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIGHDCCBASgAwIBAgIBKTANBgkqhkiG9w0BAQUFADCBlTELMAkGA1UEBhMCQlIxFDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVjZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAtIFJGQjEpMCcGA1UECxMgQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBDR1BGMB4XDTEzMTIxMDE1MTYwMVoXDTIwMTIxMTAzMDAwMFowgZwxCzAJBgNVBAYTAkJSMRQwEgYDVQQKEwtJQ1AtQnJhc2lsMRYwFAYDVQQLEw1DR1BGIC0gQlAxMDMwHwYDVQQLExhBQyBUZWNub3NlZyBTVVMgLSBURSBTVVMxLjAsBgNVBAMTJUFDIFRlY25vc2VnIFNVUyBEb2N1bWVudG9zIGUgQ29ubmVjdCBTZWd1cm8gdjCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAM5kOZP3hPN2KvISbA3c7eSSs6n4uXKAX7Z3iyrsxy9nnNWkghEAIDcQyvmIi7S6L4Vq1xYPtmhIKki8fw3W0v3sTyo1JcpYmUu1w9Ol999Yl9DGK6yEpYUu67bbZinVc6SkCz4GFw3AFXnkWvTLxRzGvBsgyCQ9ZQUuu+5LT3T6iK1sbwbkWQfamRmMEffyCHp9yixm0xA3Z7DEiuJuPUhcOzoEoX1WRtlJyFodE0zZP3PqxwIEwKvE5dlU7W8eYZuKo2RFMGv8uEjioJMFs5nl+WtbLZWbFB8X76L93jimmhPf/v9+ba6EoV1oMD5F65le/ZSP5C7m8stE1r5MIUECAwEAAaOCAh4wggIaMAwGA1UdEwEB/wQCMAAwQwYDVR0gBDwwOjA4BgpggXhkAAUCAwEMMCowKAYIKwYBBQUHAgEWHGh0dHA6Ly93d3cuaWNwYnJhc2lsLmdvdi5ici8wDgYDVR0PAQH/BAQDAgXgMBMGA1UdJQQMMAoGCCsGAQUFBwMJMA0GA1UdDgQGBASBUxIsMDMGCisGAQQBgYwfAgEBBCUwIwIBFhlodHRwczovL2F0aS5nb3YuYnIvQVRJL1RSQUNIQS8wDQYKKwYBBAGBjB8CAQIEfzB9BgNVHREEdjB0gRNjZ3BmQHNlci5nb3YuZXNjcuiIYQYFYEwBBAGI2k/IkQEELzhlNGRkMTgxYTliNjI4NzlkYTMxMTECMzM1Mjc3NTIwMDAxMTU2NTIwNzM2MTJmNTYzMDc2NDU2MzU0MTMzNTZlMzAyMAoBDAGrRgQJGwdERVNUQ0lPMA0GCSqGSIb3DQEBBQUAA4IBAQCiNujGI8h5KEjjT6KwIkNHW7yL6PJomBJs2ZGynDhYzVKB+Xnc5+HssezxzJtkfRmIE3/0FZkBCn21EJIj+oOfHa+Ng8M2WZi9On1TUAzJZurjtbntCqxk+Xxg8E1WtaK56k8X93OWefaHA0r4vKc82KvZav4StaLnECAmATvhK8ML73kALUnQn+oycqfixoTSmdbOZm1SNMydQtAs7DDZoZktdoaRd25F98rqpUHzJ4BzxNvBcqdtF2b5MsznqsbO5VDhYCheAifT6UrasnD9K9yWnxyKcRF28vY/sK68spynON0dvIaToE2H2tiSSTzXibIKQglJXWJGeNG17wrN")));
			// Appended in source order. Duplicate certificates are not filtered here; how they
			// behave afterwards is up to MemoryCertificateStore.AddRange.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIF7jCCA9agAwIBAgIBKjANBgkqhkiG9w0BAQUFADCBlTELMAkGA1UEBhMCQlIxFDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVjZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAtIFJGQjEpMCcGA1UECxMgQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBBTkNFRjAeFw0zMDEwMzEyMTQxNTBaFw0zNjEwMzEwMDEwMDBaMIHLMQswCQYDVQQGEwJCUjEUMBIGA1UEChMLSUNQLUJyYXNpbDE8MDoGA1UECxMzQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIGRvcyBDb3JyZWlvcyAtIEFDIENvcnJlaW9zMUswSQYDVQQDE0JBdXRvcmlkYWRlIENlcnRpZmljYWRvcmEgZG9zIENvcnJlaW9zIGRhIFByZXNpZGVuY2lhIGRhIFJlcHVibGljYSB2MjCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAPw7b8zdaOznthEcRR/KwAVh/av83IzKlxtCriuKEW2mAuIIrPaj3UcH2araP/cHcs0WLLtxG4U8AbaWCXnpYLCHNcU9g9HEOGZ64oiidZTobHdtW1wQj16I7X6eIwqiGpe3K/lGOnjozUyYFEQ0IR8GRzQ5++MqWLeNlkqwmzNP8liTliAIxxLKmpqhn4SR1IZovgHN4ESdzth+GI1DyCXAnRUcrby7akt5vGUXPfAtVY3Ph0VCN2LcBs9qd4WfqmEh2biW0zW4BDv4Y4pHYccOmmJJcq3BQR71+ZF/FLHwdZCran4bhPXZTYzCXIKZo8+7zCFWc42SvQSg72jxIVsCAwEAAaOCAV4wggFaMA8GA1UdEwEB/wQFMAMBAf8wHwYDVR0jBBgwFoAUgXfuPK4WPwz3pCMm1x4xftVcH9AwHQYDVR0OBBYEFEAzcojCToWh17btyRmM4pkdwOFpMA4GA1UdDwEB/wQEAwIBBjCBxgYDVR0gBIG+MIG7MIG4BgZgTAEEAQwwga0wLwYIKwYBBQUHAgEWI2h0dHA6Ly93d3cuaWNwYnJhc2lsLmdvdi5ici9kcGNhYy5wZGYwegYIKwYBBQUHAgIwbhpsTyB1c28gZG8gY2VydGlmaWNhZG8gZW0gYXBsaWNhw6fDo28gZGV0ZXJtaW5hZGEgcG9yIGxlaSwgY29uZm9ybWUgZGlzcG90IG5vIHNldSBEUEMuMCYGA1UdEQQfMB2gGwYMKwYBBAGB7VOBGgwBMwYMKwYBBAGB7VOBGwEwDQYJKoZIhvcNAQEFBQADggIBAHk/McUvKNWmwJaJCMvTJsBzTGA5hpRqed9BfjVkW3RiLUrIbBIUSU3o5z/UOIp49QeFtBcpHfZtINV51e2WV7lURnXbkd/yNyWb7+0Xj/FkHZsRzUffnK1LlHszfSpikDWAPZeUv369jYVITJobG1T/aAie+yi5TtrSmpYxXNmNRgPRdzwgQrMYFuQaUD0KHEPz6u3bWmGOHeobGg9heWh769cNsHuSgOXsLmY0z1UrdEEyuzczCzsFUi57DekIIkUN5bwFoTk32hLgcxpaeTMidifzubyXiS5niUMVxnimFPap4nGieKUaI/xKVIaI5ZW3A/GtVfW9uu6rjZNGROYugDSyKUjPRDjOU+d2QWpRFkimRZtcaAoQFPzgcBmvZoSCNJ6J9O/xln3tLNHOvK8QjFvMRUqPCqgE6867U+JsGw3oHyrRpIlzAO/Dz4Osak4dJYykUc1FkTmM6sfbkFRbNghI60zYIPJzJENOyBRPkYGgEsquAkksUOJw3s3U69dN03NHHwIsKtRqEYluybfS8Z2NuqwsEi+TeFoisH0KIH0GqdmraZGLMgirqwV7/coNpj3bm4jboUJg12Vu10OGpYiz1qZQ9n2Xg8KyWdz/es7zyqHLxBaMp+C0uaBW5HuBCdfCv5wIKAkcP+cUy4KMKJdb6243nfSB5Y893eZv")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIGHDCCBASgAwIBAgIBKzANBgkqhkiG9w0BAQUFADCBlTELMAkGA1UEBhMCQlIxFDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVjZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAtIFJGQjEpMCcGA1UECxMgQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBBTkNFRjAeFw0xNTA2MzAxMzQ3MDBaFw0yMTA2MzEwMzAwMDBaMIGQMQswCQYDVQQGEwJCUjEUMBIGA1UEChMLSUNQLUJyYXNpbDEwMC4GA1UECxMnQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIGRhIFZhbGlkYS1yZWVzMTswOQYDVQQDEzJBdXRvcmlkYWRlIENlcnRpZmljYWRvcmEgZGEgVmFsaWRhLXJlZXMgLSBBQyBWYWxpZGEwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCdsoyLum9p6OWOqmqLNxdusrfi6XiHzDeJN/9x0JPpNOyimTkXMLs2KW5LBTKgHfbIZiN9cWXIXWRDMkNTtofvCOOcqpqG/+FbI9p+Ued5svCthht/1Lk8xFcGZXThB/RVin7461XlzfI/hTPbmP9l9451SYNGw2FFp2wY75fA21WTSxvzCeXk2Gye1OXr9NitHUSxZF/An2IcpBYpkmw8kav45S2wJ8R/kYhgP0jHmUBDSp1TWqnH1A8mOZyQDIGUa/Y6MWF/r3wtBhv+yukA7dQbv7tcCzo9pC2zxbL1RK3aOqCoW1L5z9v3ESrul+KW6sR06rVBWwPFIbqvGb/lAgMBAAGjggIeMIICGjAMBgNVHRMBAf8EAjAAMEMGA1UdIAQ8MDowOAYKYIF4ZAAFAgMBDDAqMCgGCCsGAQUFBwIBFhxodHRwOi8vd3d3Lmljc2JyYXNpbC5nb3YuYnIvMA4GA1UdDwEB/wQEAwIF4DATBgNVHSUEDDAKBggrBgEFBQcDCTANBgNVHQ4EBgQEgVMSLDAzBgorBgEEAYGMHwIBAQQlMCMCARYZaHR0cHM6Ly9hdGkuZ292LmJyL0FUSS9UUkFDSEEvMA0GCisGAQQBgYwfAgECBH8wfQYDVR0RBHYwdIETY3RpZkBzZXIuZ292LmVzY3KIYQYFYEwBBAGI2k/IkQEELzZlZGU0ZDRkNzViOTdkM2E2Y2MzMjUDMzMzODUyMzM1NzMxMzkzODMzMzA2NjUwMzY3MjMwNjg0MzM0NDkzMTM2MzYyMAoBDAGrRgQJGwdERVNUQ0lPMA0GCSqGSIb3DQEBBQUAA4IBAQA6fyl0O3fyrpsue0aALksxyXZ4I3IiTn128L9y+EqKxnKEkj3N05YlZ9msThPIf/TiPWwidV6BezZtaXBDoNn5BMNGI7Rs5O7TbpJ3f3nmX2B5O9jDiA2EmyOP3NTcKz8KKMBXooAx6paNWcdNABNDrT5Xwc62pQ3li0ApefstgeTNiKhgI6tbk1s2poS9wTz8AVVqiSgYSa4nO1l1XtVu8SrIfYo8eqjitcIcPq1cJHJYhAHFAgaXC0ml8w/IEIYiuBlDKbzEfAX1kvG6Bg2E9yVNhuU/H0g+Vyl1e+9klpYTYo3dZCpvqEGZrPuw7jA2z9AocqEWk49PvUd0fQ8t")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIF5zCCA8+gAwIBAgIBKjANBgkqhkiG9w0BAQUFADCBlTELMAkGA1UEBhMCQlIxFDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVjZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAtIFJGQjEpMCcGA1UECxMgQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBBTkNFRjAeFw0xNTExMjAxMjAwMDBaFw0yMTExMjEwMzAwMDBaMIHGMQswCQYDVQQGEwJCUjEUMBIGA1UEChMLSUNQLUJyYXNpbDFFMEMGA1UECxM8QXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIGRhIFNlcmFzYS1SIEltYWdlbSBEb2N1bWVudG9zIFYyMUUwQwYDVQQDEzxBdXRvcmlkYWRlIENlcnRpZmljYWRvcmEgZGEgU2VyYXNhLVIgSW1hZ2VtIERvY3VtZW50b3MgLSBBQyBTRVJBU0FWMjCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAJT5xTjqmKLpvQVjcoLFTfpqiCijU7QsDGSJeTuVfAb+30VI8Rm632DTGwo3Nv5tMsuv8j8XFbKB8tbDQ7yzJBodQpMfhMiQAqwN/fFZP0j3kiQ0gCix7wbbP840/WLhTe3t0oZqgb40dZeuGwsJGnujET0Q7cGNJILixsPOlOc7IocqBqhI+nCscmuYJpyWNcZrMvMGVFaUyCleE+Quzz40AtOJcvc2QztG8d/tcEqf3Q2XqQKKbCaETVhjFJCj3QNazIurvNAWny9VuRh2sz9fvNjoRMf6eLFEJTvJp4HgjOBrjHJy0rjHaNOww53L9RxCHZwW/IfBn8F7KUszcCUCAwEAAaOCAigwggIkMAwGA1UdEwEB/wQCMAAwQwYDVR0gBDwwOjA4BgpggXhkAAUCAwEMMCowKAYIKwYBBQUHAgEWHGh0dHA6Ly93d3cuaWNwYnJhc2lsLmdvdi5ici8wDgYDVR0PAQH/BAQDAgXgMBMGA1UdJQQMMAoGCCsGAQUFBwMJMIGEBgNVHR8EfTB7MHmgd6B1hjNodHRwOi8vbGNyLml0aS5nb3YuYnIvbGNyL2FjLXNlcmFzYXYyLWJhaXhhLWNvbXBsLWMyLmNybIZAaHR0cDovL2xjci5pY3AtYnJhc2lsLmdvdi5ici9sY3IvYWMtc2VyYXNhdjItYmFpeGEtY29tcGwtYzIuY3JsMB0GA1UdDgQWBBQXyx+XtNN8JmTs4eAqDNn8hpdCvzAfBgNVHSMEGDAWgBRAM3KIwk6FobXu23JGYzimR3A4aTAOBgorBgEEAYGMHwIBAQQlMCMCARYZaHR0cHM6Ly9hdGkuZ292LmJyL0FUSS9UUkFDSEEvMA0GCisGAQQBgYwfAgECBIGH/iVTRVJBU0EtUiBBQyAtIElORlJBRVNUUlVUVVJBIENSSVRJQ09SQSBTRVJWSUNFUyBBTEwgUklHSFRTIFJFU0VSVkVEIC0gQ05QSiAwOTkwMzQ3NzAzMjYgLSBDTCBCUkFTSUwgLSBDTk4gMTY3MS02MzkgLSBOQVRJT05BTCBDUkVESVQgRkVERVJBVElPTjANBgkqhkiG9w0BAQUFAAOCAQEAS7m/l/ufn/zxQvr8Lpmzd2UdsjiC/VRK2Ly/aG36KOFYB5m5jgBphJpFWty/1QQK3Ls5STf5WvtF+rDtQ+LZ8L+Kf3EtXsvd6aNGaDCVKU85DJt1ZiG73LexUDeYJ8SvmLK9fBBoguqpmokSnVJJT78nKMw+j4FVa1CZ9r+F5KkHg47fr8XXILWguGJVIufjgrd2x5Strg1PF9y8fSWcXOAimySB5j069z4J5b8Vdgks9iFdKfORle+JogEpsBw8aNCZfdSSr4/ypSC4m7q2guqYoVQk7vJIWluD2CPayszPC4AIgLyi7zbbAp6qgauaHLWCkLgNU8jZgVHbHHnOBQ==")));
			// Appending an entry only makes it findable through GetCertificate and
			// GetCertificates; it does not affect IsRootTrustedOnIcpBrasil, which looks only at
			// icpBrasilRoots.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIFTDCCAzSgAwIBAgIBIzANBgkqhkiG9w0BAQsFADBcMQswCQYDVQQGEwJCUjETMBEGA1UECgwKSUNQLUJyYXNpbDE2MDQGA1UECwwtU2VjcmV0YXJpYSBkZSBHZXN0YW8gZSBDb250ZXh0byBFbGV0cm9uaWNvMCAXDTIwMDExMTE3NDUxN1oYDzIwOTkxMjMxMjM1OTU5WjBwMQswCQYDVQQGEwJCUjETMBEGA1UECgwKSUNQLUJyYXNpbDEwMC4GA1UECwwnU2VjcmV0YXJpYSBkZSBHZXN0YW8gZSBDb250ZXh0byBFbGV0cm9uaWNvMRUwEwYDVQQDDAxBQyBHb3ZCUiB2NTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAN4Us2hwgfY0dCQKIbhFegI0vAOEKXO7fq2zpo7gqjFOmoMjA16+KR8ojikHxTxojtul6ou4L6fDeVO2EkEwUJiRNcnxSg0CCV9Dqy6HP/W5fNTcwm72v1jlvTPVvxBE9Io+1tglTafg1G2jWj+PfP30Eee2rSAnb4f4Tgta/fec8kpqbn4DscNMd0MmUD4e579rX989Bkg2E6Z10CZr6cE6yKeUnwd+6awOU56eNnlcPfS37S0GP6gl6RblyCxsZNHmtiqWQA8ihNRichbjAI1yldAIXHRfqlOV4agoGnGleLdF0hVasduR8BEFllVj72KRwwEKz29JW5vk94QJ/00CAwEAAaOBxDCBwTAPBgNVHRMBAf8EBTADAQH/MB8GA1UdIwQYMBaAFEQzcojCToWh17btyRmM4pkdwOFpMDUGA1UdIAQuMCwwKgYEYEwBBw8wIjAgBggrBgEFBQcCAjAUGhJDb25uZXQgQ01TIHYxLjAuMzAOBgNVHQ8BAf8EBAMCAQYwPwYDVR0EMDgCBmBMAQIBFzAuMB4wHAYIKwYBBQUHAQEwEAwOY3J0dkBnb3YuYnIvQjEECF42gAAAAAAwDQYJKoZIhvcNAQELBQADggEBAHXrraG/brlZKcIhZ80MsMxex5Q5w/XhDvo1Kj228vu08sYm6H0KDe0wFHwqZclf2b9qL1IMrNe5MMs3HDu2Vx9wew7jl0UYxJuYlmvMCVHOMslQ5Dz2X8xdScvKBFgCRg2yTmSiNTS1fK4WoBkxoQjg2BsLVEK9ygqkH2pcQZuJh7/EZZxEST2oQSB1oYLpnzsfLbyeDdC2aUIlXBNES3HcWF4tFPKThQ1LR/0Q7yk0gWlWX3ClcCZqrSQqkRm1dteVLEOH6vHYWzL12+wqrCEo+BVA/I4ldOljgEpdTiZ6skQFF9dzOXAl8s2urUpBk4Dk5qB6ICJjJQYVT/XeEek=")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIF9jCCA96gAwIBAgIBLTANBgkqhkiG9w0BAQUFADCBlTELMAkGA1UEBhMCQlIxFDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVjZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAtIFJGQjEpMCcGA1UECxMgQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBDR1BGMB4XDTE0MzAxMjMYMzYwMFoXDTIwMTIzMDAzMDAwMFowgasxCzAJBgNVBAYTAkJSMRQwEgYDVQQKEwtJQ1AtQnJhc2lsMRYwFAYDVQQLEw1DR1BGIC0gQlAxMDMwHwYDVQQLExhBQyBUZWNub3NlZyBTVVMgLSBURSBTVVMxPTA7BgNVBAMTNEFDIFByb2RlbWdlIHwgU2VndXJvIFBhcmEgRGVzcGFjaG8gZSBTdGF0dXMgU09MTyB2MjCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALTnO8fbLk43WvcwEQiZmyl+DaXlWFlAQuqrd7J6NUx+idDK3GWI15p4OVDBJmJUbg+K+fGtg4Y6SPHDCD3Ut8a4LoHYR4QP48TaD5NrqghBTvRZc")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIG3zCCBMegAwIBAgIBKjANBgkqhkiG9w0BAQUFADCBlTELMAkGA1UEBhMCQlIxFDASBgNVBAoTC0lDUC1CcmFzaWwxPTA7BgNVBAsTNFNlY3JldGFyaWEgZGEgUmVjZWl0YSBGZWRlcmFsIGRvIEJyYXNpbCAtIFJGQjEpMCcGA1UECxMgQXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIFJhaXogLSBBTkNFRjAeFw0xNjA4MTcxMiAxOTAwWhcNMjIwODE4MDAwMTAwWjCByTELMAkGA1UEBhMCQlIxFDASBgNVBAoMC0lDUC1CcmFzaWwxQzBBBgNVBAsMOkF1dG9yaWRhZGUgQ2VydGlmaWNhZG9yYSBkb3MgQ29ycmVpb3MgLSBBQyBDb3JyZWlvcyB2NDFDMEEGA1UEAww6QXV0b3JpZGFkZSBDZXJ0aWZpY2Fkb3JhIGRvcyBDb3JyZWlvcyBkYSBQcmVzaWRlbmNpYSBkYSBSZXB1YmxpY2EgdjQwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQC+hLMoSElStqQ07dh4lFj1EmlMzvTBCwW4ZWHAtLGsBx/OCFARmMhcmeQ05WCAdGJ7ivKle1lJnbg7BJh7Zk+EanOnX445UVBSA5hPn4KElH0r7uBETvjt66unaisABb6eCoMHSJtj3dJmtV/9yly4T+7T6E4qhN3IHcdx0mnXARxbD3m/lDmXhu87C4BaOqJrAjMfEKt15/tOYqvxIdZkjfIRI96vwcnJE6fhKvYCYky98YtLjN1oUtqWgBbn0ig9XBpCBh73ce5nmPD4/DI96IbPNQ+z1Qm4zkTm6rF/ewAnWajibhTfcn6qNnDFXGkzJiAy6nwnhWhDa93YSL7LAgMBAAGjggIfMIICGzASBgNVHRMBAf8ECDAGAQH/AgEAMB8GA1UdIwQYMBaAFIF37jyuFj8M96QjJtceMX7VXB/QMB0GA1UdDgQWBBSdJT8fghaY6PwEJynmsfLBLs4UrzATBgNVHSUEDDAKBggrBgEFBQcDAzAQBgorBgEEAYN8AQEBBAIFADAOBgNVHQ8BAf8EBAMCAQYwPAYDVR0EBDUCAQEwMzAxBggrBgEFBQcBAQQlMCMwIQYIKwYBBQUHMAGGFWh0dHA6Ly9vY3NwLmljcGJyLmdvdi5icjBIBgNVHSAEQTA/MD0GBmBMAQcPMDMwMQYIKwYBBQUHAgEWJWh0dHBzOi8vcmVwb3NpdG9yaW8uZ3NzLmNvcnJlaW9zLmNvbS5icjAwBgNVHREEKTAnoCUGBWBMAQUHoBwMGkJSMTIuMzE2LjI5MS45OTAwMDkxNjk1MDAwMDANBgkqhkiG9w0BAQUFAAOCAQEABAWQfMMwMwPPNj9PJNe27u9bsKAYPfrco060wd7W7xUFSdyw5MvUJzOIs7HFvSGZ3koD9AFFZPdcCAEL4676bszmsDNHqa+sSywyrrNzR365e+kPI7nEovG2lEngKwT0fJN2BERypqSGF+c49D+sYksfYyLmoFyUe6aFwTub1TpyQFH+AZ68vT127Q12fbGgJuzokTkLIvwivv4DsE/VarrMIoZrXj/nnFRnIuJGb8o3euTk0Er3QDU6E6vIha062sye4ALgd2IKqlxwnfStxAGjOjvZwgps5RDczkDc2LlN9PBT9phjvoUr48XuV1CzR12T9l8u1K9/uPnS9tUgmg==")));
			// Entries are independent of each other; inserting or removing one only changes what
			// privateStore can return, not the roots or the trust checks.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("MIIF3zCCA8egAwIBAgIBIzANBgkqhkiG9w0BAQsFADBcMQswCQYDVQQGEwJCUjETMBEGA1UECgwKSUNQLUJyYXNpbDE2MDQGA1UECwwtU2VjcmV0YXJpYSBkZSBHZXN0YW8gZSBDb250ZXh0byBFbGV0cm9uaWNvMB4XDTE0MDgwMTEyMjQwMFoXDTE5MDgwMTE1MjM1NlowgcYxCzAJBgNVBAYTAkJSMRQwEgYDVQQKEwtJQ1AtQnJhc2lsMUUwQwYDVQQLEzxBdXRvcmlkYWRlIENlcnRpZmljYWRvcmEgZGEgU2VyYXNhLVIgSW1hZ2VtIERvY3VtZW50b3MgVjIxRTBDBgNVBAMTPEF1dG9yaWRhZGUgQ2VydGlmaWNhZG9yYSBkYSBTZXJhc2EtUiBJbWFnZW0gRG9jdW1lbnRvcyAtIEFDIFNFUkFTQVYyMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA7CUPfPzqJOtWdC1/TQFugx/y1N2dWfiPWN7Iq5xgKvLSqzR+ATU/Sdts55/iLbqKsqvDfo7iPTNFHF/MW3K8hEXacSGnxq0hDArl6RaAfNMNsabN8x+6RD/B/jDGEZtT3iWsomqSgK+WwNM5g8iDbTof904tJUCBAE+z9BfR4FGHa5pSGD8MEzHozA/ChZYPsB4E6g9xNfZVPgwlmIlBPkjepq59iIl+8YhwPKPOEDpbkyzDzM4ixpb2kQv0I0O/8HDeMbNXiKcXVFWLb2yJarw5mYdcQ1qDN50lnaym4eIhj65dtfzp7LMN0WxKQZUMKONJffmwZGKbKKHfD9b2swIDAQABo4IDGzCCAxcwDAYDVR0TAQH/BAIwADBDBgNVHSAEPDA6MDgGCmCBeGQABQIDAQwwKjAoBggrBgEFBQcCARYcaHR0cDovL3d3dy5pY3BicmFzaWwuZ292LmJyLzAOBgNVHQ8BAf8EBAMCBeAwEwYDVR0lBAwwCgYIKwYBBQUHAwkwgYQGA1UdHwR9MHswOaA3oDWGM2h0dHA6Ly9sY3IuaXRpLmdvdi5ici9sY3IvYWMtc2VyYXNhdjItYmFpeGEtY29tcGwtYzIuY3JsMD6gPKA6hjhodHRwOi8vbGNyLmljcC1icmFzaWwuZ292LmJyL2xjci9hYy1zZXJhc2F2Mi1iYWl4YS1jb21wbC1jMi5jcmwwHQYDVR0OBBYEFBBVQa837O9gQokjSUe6d7v5A6McMB8GA1UdIwQYMBaAFEAzcojCToWh17btyRmM4pkdwOFpMA4GCisGAQQBgYwfAgEBBCUwIwIBFhlodHRwczovL2F0aS5nb3YuYnIvQVRJL1RSQUNIQS8wDQYKKwYBBAGBjB8CAQIEgYf+JVNFUkFTQS1SIEFDIC0gSU5GUkFFU1RSVVRVUkEgQ1JJVElDT1JBIFNFUlZJQ0VTIEFMTCBSSUdIVFMgUkVTRVJWRUQgLSBDTlBKIDA5OTAzNDc3MDMyNiAtIENMIEJSQVNJTCAtIENOTiAxNjcxLTYzOSAtIE5BVElPTkFMIENSRURJVCBGRURFUkFUSU9OMC4GCisGAQQBgYwfAgEDBCAwHgYUKwYBBAGBjB8BAQQQUy4wNDcuMDEwLjI2NC0yMH0GA1UdEQR2MHSBE2N0aWZAc2VyLmdvdi5lc2NyiGEGBWBMAQQBiNpPyJEBBC85ZWRlNGQ0ZDc1Yjk3ZDNhNmNjMzI1AzMzMzg1MjMzNTczMTM5MzgzMzA2NjUwMzY3MjMwNjg0MzM0NDkzMTM2MzYyAQxhQ25wajowOTkwMzQ3NzAzMjYKAQwBq0YECRsHREVTVENJTzANBgkqhkiG9w0BAQsFAAOCAQEAhuGaoSenbygkYKixYRSpfdZvdA8JLQx2e66rvERjdYQwo5qMLcSRBG8Hvv6ick0d0Vg7nl245Umf9TkQBWbsAjXklptxRjkOdek4VxtByunvoYGCfcOiJMePEksriPFnQTzxGsXyxlrv+iYC+gib+FTfYiSDGloQbj0w2qsDRRoVen/59CVM0e6nsQ39eRcAevS49UzG8L801IPbg+70Zb12aLv19GM3hHlp/rZHoA6UNesuq4A1JGeceoYNgsPNjv9tO+0Bda8720xSa69gHkdvrgQDOJARI+8bpGaLxulhqD2w/KXj8cRzGBg3vx8h4ittT6bCLYtG4HnZOghHQQ==")));

			// The remaining entries repeat the same decode-and-append step. Each of them must be
			// valid Base64 and a decodable certificate, since none of the calls guards against
			// failure.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			// Continues the same list. Appending order matters only for the order in which
			// AddRange receives the certificates.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			// Same decode-and-append step; these certificates reach lookups through privateStore
			// only.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			// Same pattern as above; an exception from any line stops everything after it and
			// propagates out of the method.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			// Further entries of the same list, handled identically to the ones above.
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));

			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			icpBrasilCAs.Add(PKCertificate.Decode(Convert.FromBase64String("<ca-certificate-base64>")));
			// Returns the complete list to initialize, which passes it straight to
			// privateStore.AddRange and keeps no other reference to it.
			return icpBrasilCAs;
		}

		/// <summary>
		/// Create a list containing the Windows trust anchors
		/// </summary>
		/// <returns>The list of Windows trust anchors</returns>
		private static List<PKCertificate> getWindowsRoots() {

			// Collects trust anchors from both Windows locations into one list that becomes
			// windowsRoots.
			var roots = new List<PKCertificate>();

			// The machine-wide Root store is read first, so its certificates come before the
			// current user's in the list.
			roots.AddRange(getWindowsCertificates(StoreName.Root, StoreLocation.LocalMachine));
			// The current user's Root store follows. A certificate present in both locations
			// appears twice, which does not change the result of the Exists check in
			// IsRootTrustedOnWindows.
			roots.AddRange(getWindowsCertificates(StoreName.Root, StoreLocation.CurrentUser));

			// Never null: if both stores fail to open, this is an empty list, and
			// IsRootTrustedOnWindows then returns false for every certificate.
			return roots;
		}

		/// <summary>
		/// Create a list containing the Windows CAs
		/// </summary>
		/// <returns>The list of Windows CAs</returns>
		private static List<PKCertificate> getWindowsCAs() {

			// Windows CA certificates go only into privateStore, not into any trust list.
			var cas = new List<PKCertificate>();

			// Reads the CertificateAuthority store at machine level and then at user level, with
			// the same error handling as the root stores.
			cas.AddRange(getWindowsCertificates(StoreName.CertificateAuthority, StoreLocation.LocalMachine));
			cas.AddRange(getWindowsCertificates(StoreName.CertificateAuthority, StoreLocation.CurrentUser));

			// May be empty if both stores fail to open or every certificate is skipped; initialize
			// accepts that.
			return cas;
		}

		/// <summary>
		/// Create the trust anchor for GOV.BR.
		/// </summary>
		/// <returns>The trust anchor.</returns>
		private static PKCertificate getGovBRRoot() {
			// Unlike the root getters, this passes the text directly to the string overload of
			// PKCertificate.Decode instead of converting it to bytes first. It is called once,
			// from initialize, and its result is stored in govBRRoot.
			return PKCertificate.Decode(
				"MIIFTDCCAzSgAwIBAgIBIzANBgkqhkiG" +
				"9w0BAQsFADBcMQswCQYDVQQGEwJCUjET" +
				"MBEGA1UECgwKSUNQLUJyYXNpbDE2MDQG" +
				"A1UECwwtU2VjcmV0YXJpYSBkZSBHZXN0" +
				"YW8gZSBDb250ZXh0byBFbGV0cm9uaWNv" +
				"MCAXDTIwMDExMTE3NDUxN1oYDzIwOTkx" +
				"MjMxMjM1OTU5WjBwMQswCQYDVQQGEwJC" +
				"UjETMBEGA1UECgwKSUNQLUJyYXNpbDEw" +
				"MC4GA1UECwwnU2VjcmV0YXJpYSBkZSBH" +
				"ZXN0YW8gZSBDb250ZXh0byBFbGV0cm9u" +
				"aWNvMRUwEwYDVQQDDAxBQyBHb3ZCUiB2" +
				"NTCCASIwDQYJKoZIhvcNAQEBBQADggEP" +
				"ADCCAQoCggEBAN4Us2hwgfY0dCQKIbhF" +
				"egI0vAOEKXO7fq2zpo7gqjFOmoMjA16+" +
				"KR8ojikHxTxojtul6ou4L6fDeVO2EkEw" +
				"UJiRNcnxSg0CCV9Dqy6HP/W5fNTcwm72" +
				"v1jlvTPVvxBE9Io+1tglTafg1G2jWj+P" +
				"fP30Eee2rSAnb4f4Tgta/fec8kpqbn4D" +
				"scNMd0MmUD4e579rX989Bkg2E6Z10CZr" +
				"6cE6yKeUnwd+6awOU56eNnlcPfS37S0G" +
				"P6gl6RblyCxsZNHmtiqWQA8ihNRichbj" +
				"AI1yldAIXHRfqlOV4agoGnGleLdF0hVa" +
				"sduR8BEFllVj72KRwwEKz29JW5vk94QJ" +
				"/00CAwEAAaOBxDCBwTAPBgNVHRMBAf8E" +
				"BTADAQH/MB8GA1UdIwQYMBaAFEQzcojC" +
				"ToWh17btyRmM4pkdwOFpMDUGA1UdIAQu" +
				"MCwwKgYEYEwBBw8wIjAgBggrBgEFBQcC" +
				"AjAUGhJDb25uZXQgQ01TIHYxLjAuMzAO" +
				"BgNVHQ8BAf8EBAMCAQYwPwYDVR0EMDgC" +
				"BmBMAQIBFzAuMB4wHAYIKwYBBQUHAQEw" +
				"EAwOY3J0dkBnb3YuYnIvQjEECF42gAAA" +
				"AAAwDQYJKoZIhvcNAQELBQADggEBAHXr" +
				"raG/brlZKcIhZ80MsMxex5Q5w/XhDvo1" +
				"Kj228vu08sYm6H0KDe0wFHwqZclf2b9q" +
				"L1IMrNe5MMs3HDu2Vx9wew7jl0UYxJuY" +
				"lmvMCVHOMslQ5Dz2X8xdScvKBFgCRg2y" +
				"TmSiNTS1fK4WoBkxoQjg2BsLVEK9ygqk" +
				"H2pcQZuJh7/EZZxEST2oQSB1oYLpnzsf" +
				"LbyeDdC2aUIlXBNES3HcWF4tFPKThQ1L" +
				"R/0Q7yk0gWlWX3ClcCZqrSQqkRm1dteV" +
				"LEOH6vHYWzL12+wqrCEo+BVA/I4ldOlj" +
				"gEpdTiZ6skQFF9dzOXAl8s2urUpBk4Dk" +
				"5qB6ICJjJQYVT/XeEek=");
		}

		/// <summary>
		/// Create the trust anchor for Paraguay.
		/// </summary>
		/// <returns>The trust anchor.</returns>
		private static PKCertificate getParaguayRoot() {
			// Uses the same string overload of Decode as getGovBRRoot. The result goes only into
			// paraguayRoot, so this certificate does not affect lookups or the trust checks.
			return PKCertificate.Decode(
				"MIIFjTCCA3WgAwIBAgIUTvX894YVpis8" +
				"ESyz+sxKQm8kwKUwDQYJKoZIhvcNAQEL" +
				"BQAwWTELMAkGA1UEBhMCUFkxDTALBgNV" +
				"BAMMBFJBSVoxMjAwBgNVBAoMKURpcmVj" +
				"Y2lvbiBOYWNpb25hbCBkZSBDb250cmF0" +
				"YWNpb24gUHVibGljYTAeFw0yMTA2MTEx" +
				"MzIxNTNaFw00NjA2MTEwODAwMDBaMFkx" +
				"CzAJBgNVBAYTAlBZMQ0wCwYDVQQDDARS" +
				"QUlaMTIwMAYDVQQKDClEaXJlY2Npb24g" +
				"TmFjaW9uYWwgZGUgQ29udHJhdGFjaW9u" +
				"IFB1YmxpY2EwggEiMA0GCSqGSIb3DQEB" +
				"AQUAA4IBDwAwggEKAoIBAQC5N4SBose9" +
				"MuyCRVgcg7FqDLgbsiG8W4qhuYlQ9HPt" +
				"df+vle3PSbFeo9HvQARQ6jcVXFUmcRD3" +
				"wQmqykKlQiHE2fJ5JdBrCk/nx4rjGtRU" +
				"xbSEiRp21QqM2pag4BPS05nsWD+6xNMQ" +
				"vTVwKI7C+s+ikNP0zkhIhi/FnURAE63W" +
				"KCAwmtFkpP+SUJHBTRQeYDX735qvHGry" +
				"MtPbHdHTgaewmAj9I9+Y0Qa5PouS9cUB" +
				"XRJM1tw7pnHuDgabnWgx/MgDrQrIpOJM" +
				"H190bB4Ys7hs+kFFx5hGeRiCOJGYsRHP" +
				"31FLtexHDEIc/KuHjZY9wBeignCrSQVE" +
				"bcn/AgMBAAGjggE9MIIBOTASBgNVHRMB" +
				"Af8ECDAGAQH/AgEAMA4GA1UdDwEB/wQE" +
				"AwIBBjAgBgNVHREEGTAXpBUwEzERMA8G" +
				"A1UEAwwIUkFJWiBQWTAdBgNVHQ4EFgQU" +
				"Tvf894YVpis8ESyz+sxKQm8kwKUwNwYI" +
				"KoVchEoBEQQrMCkAAwIAhoEZSVRJIFJv" +
				"b3QgQ0EgUmVzcG9uc2FibGUgUHkwYAYD" +
				"VR0gBFkwVzBVBgtghkgBhvpsCgEDAQUw" +
				"RjBEBggrBgEFBQcCARY4aHR0cHM6Ly9j" +
				"b250cmF0YWNpb25wdWJsaWNhLmdvdi5w" +
				"eS9sZWd1LWRvY3MuaHRtbDANBgkqhkiG" +
				"9w0BAQsFAAOCAQEAR3Qhm+yCV6Oqwg3A" +
				"Vyl7l6/uyDS0GkgPT+NnuxAc/7JrW8FL" +
				"RiUytU9sv28C1ogZIdem3bwZ4Rl2G1/T" +
				"f/45/6OWCXq+UBqVZTgHW2nx71cH07PP" +
				"BiIzYOGPIEOGYI/tLsrMflKjVq5XgONx" +
				"D4Xz03Nj9Rn5/iOoH/8+e5/cg80He/AU" +
				"wueTLAQiZ+P5wKEDo5cCxdnFFqPmrtLP" +
				"Qi7C3Qfo03EY6Swdf2NXKJpKmRp2xQ6l" +
				"997WFSue2gibZh47BJ2ibiw/m4xlKLze" +
				"UT2OskdUgHlIYQ+94g5HabY+lkJ3U5rT" +
				"3hWhj3fLBI5A+BEwoF8sYAY+h6pVmw==");
		}

		/// <summary>
		/// Create a list containing the certificates of
		/// the given Windows store type and location.
		/// </summary>
		/// <param name="storeType"></param>
		/// <param name="storeLocation"></param>
		/// <returns>A list containing the Windows certificates</returns>
		private static List<PKCertificate> getWindowsCertificates(StoreName storeType, StoreLocation storeLocation) {
			// Certificates read so far are kept and returned even if the store fails partway
			// through enumeration.
			var certificates = new List<PKCertificate>();
			// Declared outside the try so the finally block can close it; it stays null if the
			// X509Store constructor throws.
			X509Store winStore = null;
			try {
				winStore = new X509Store(storeType, storeLocation);
				// Opened read-only, so this method can list certificates but does not change the
				// Windows store.
				winStore.Open(OpenFlags.ReadOnly);

				// Each certificate is processed in its own try, so one bad entry is skipped
				// without stopping the rest of the enumeration.
				foreach (var certificate in winStore.Certificates) {
					try {
						// Certificates whose signature algorithm is Oids.MD2WithRSA are skipped
						// and logged at trace level, which is quieter than the warning used for
						// conversion errors.
						if (certificate.SignatureAlgorithm.Value == Oids.MD2WithRSA) {
							Logger.Trace("Ignorando o certificado raiz {0} devido ao algoritmo obsoleto", certificate.Subject);
							continue;
						}
						// Ignora o certificado ECC, pois o .Net atual não suporta
						else if (certificate.SignatureAlgorithm.Value.StartsWith(Oids.ECDsaPrefix)) {
							Logger.Trace("Ignorando o certificado raiz {0} devido ao algoritmo ECC", certificate.Subject);
							continue;
						}
						// The certificate's RawData bytes are decoded into the library's own
						// PKCertificate type, so what is stored is independent of the
						// X509Certificate2 object.
						certificates.Add(PKCertificate.Decode(certificate.RawData));
					} catch (Exception e) {
						// A conversion failure drops only this certificate; the warning carries
						// the exception and the certificate subject.
						Logger.Warning(e, "Ignorando o certificado raiz {0} devido a erro na conversão", certificate.Subject);
					}
				}
			} catch (Exception e) {
				// Failure to create, open or enumerate the store is logged with the store name and
				// location and otherwise swallowed. The method then returns whatever was collected
				// before the failure, possibly an empty list.
				Logger.Warning(e, "Erro ao ler certificados de tipo {0} e localização {1}", storeType, storeLocation);
			} finally {
				// The null-conditional call covers the case where the constructor threw before
				// winStore was assigned. Close runs on both the normal and the error paths.
				winStore?.Close();
			}
			// Never null; callers use AddRange on the result without checking.
			return certificates;
		}

		/// <summary>
		/// Sets the user store.
		/// </summary>
		/// <param name="newUserStore">The new user store (a new linked store is created).</param>
		public void SetUserStore(ICertificateStore newUserStore) {
			// Only this writer takes the lock. Two concurrent calls therefore cannot interleave,
			// and the last one to get the lock decides which user store stays in effect.
			lock (syncRoot) { // exclusive write lock
				// Replaces rather than accumulates: each call builds a fresh linked store of
				// privateStore followed by the given store, discarding any user store set before.
				// The new store is published with a single reference assignment, so lookups see
				// either the old store or the new one.
				store = new LinkedCertificateStore(new ICertificateStore[] { privateStore, newUserStore });
			}
		}

		/// <summary>
		/// Checks if a root certificate is considered trusted by ICP-Brasil.
		/// </summary>
		/// <param name="cert">The root certificate.</param>
		/// <returns>true if trusted; false if not trusted</returns>
		public bool IsRootTrustedOnIcpBrasil(PKCertificate cert) {
			// Linear scan of the six embedded roots using PKCertificate.Equals. GovBRRoot and
			// ParaguayRoot are not in this list, and neither are the ICP-Brasil CAs held in
			// privateStore.
			return icpBrasilRoots.Exists((v) => v.Equals(cert));
		}

		/// <summary>
		/// Checks if a root certificate is considered trusted by Windows.
		/// </summary>
		/// <param name="cert">The root certificate.</param>
		/// <returns>true if trusted; false if not trusted</returns>
		public bool IsRootTrustedOnWindows(PKCertificate cert) {
			// Checks against the Root-store certificates captured at initialization. A certificate
			// added to a Windows Root store after this type loaded returns false, and the list is
			// empty if both stores failed to open.
			return windowsRoots.Exists((v) => v.Equals(cert));
		}

		/// <inheritdoc />
		public PKCertificate GetCertificate(Name subjectName, BigInteger serialNumber) {
			// Reads the current store field once per call. Before SetUserStore that is
			// privateStore alone; afterwards it is privateStore plus the user store, searched as
			// LinkedCertificateStore decides.
			return store.GetCertificate(subjectName, serialNumber);
		}

		/// <inheritdoc />
		public PKCertificate GetCertificate(byte[] ski) {
			// Delegates the ski lookup to the current linked store. The result depends on which
			// user store, if any, SetUserStore last installed.
			return store.GetCertificate(ski);
		}

		/// <inheritdoc />
		public List<PKCertificate> GetCertificates(Name subjectName) {
			// Returns whatever list the current linked store builds for the subject name.
			// Certificates held only in govBRRoot or paraguayRoot are not searched.
			return store.GetCertificates(subjectName);
		}
	}
}
