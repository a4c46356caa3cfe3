/*
 * Validates sign and signature-open requests before any work is done, failing with a
 * WebPkiException that carries an error code. Other helpers then act on the checked request: they
 * load input bytes from a path or base64 text, build one linked trust arbitrator from the
 * request's arbitrator models, create a timestamp requester with the chosen authentication, and
 * write the signed result according to the output mode. The Check methods must run first.
 * SaveSignedDocumentFileAsync reads FilePath and Output.FolderPath with null-forgiving access and
 * relies on commonCheckSignRequest having required them for the modes that use them.
 */
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;
using Melsano.Pki.Stores;
using Melsano.Pki.Xml;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Api;
using Melsano.WebPkiCore.CommonApi;
using Melsano.WebPkiCore.Store;
using System.Text;

namespace Melsano.WebPkiCore
{
	internal static class CommonSignerUtil
	{
		public static void CheckSignXmlRequest(SignXmlRequest request)
		{
			// Here the arbitrator rule is checked before the common checks, the reverse of the
			// CAdES and PDF paths. An XML request that fails both therefore reports the arbitrator
			// error.
			checkXmlPolicyArbitratorRequirement(request.Policy, request.TrustArbitrators);

			commonCheckSignRequest(request);

			switch (request.SignerType)
			{
				case XmlSignedEntityTypes.Element: 
					// Element signing needs at least one way to pick elements: a single id, a
					// non-empty id list, or an XPath. Any one of them is enough.
					if (string.IsNullOrEmpty(request.ToSignElementId) && (request.ToSignElementsIds == null || !request.ToSignElementsIds.Any()) && string.IsNullOrEmpty(request.ToSignElementsXPath))
						throw new WebPkiException($"A {nameof(request.ToSignElementId)} or a {nameof(request.ToSignElementsIds)} or a {nameof(request.ToSignElementsXPath)} parameter must be set on {XmlSignedEntityTypes.Element} signer type", ErrorCodes.BadRequest);
					break;
				// Whole-document types and any other value need no extra parameter.
				case XmlSignedEntityTypes.Document: 
				case XmlSignedEntityTypes.InfoDocument: 
				default: 
					break;
			}
		}

		public static void CheckSignCadesRequest(SignCadesRequest request)
		{
			commonCheckSignRequest(request);

			checkCadesPolicyArbitratorRequirement(request.Policy, request.TrustArbitrators);

			// The co-sign path is optional, but when it is given it must name an existing file at
			// the time of the check.
			if (!string.IsNullOrEmpty(request.CmsToCosignFilePath) && !new FileInfo(request.CmsToCosignFilePath!).Exists)
				throw new WebPkiException("File to co-sign not found", ErrorCodes.InvalidParameter);
		}

		public static void CheckSignPdfRequest(SignPdfRequest request)
		{
			commonCheckSignRequest(request);

			checkPadesPolicyArbitratorRequirement(request.Policy, request.TrustArbitrators);
		}

		public static void CheckValidateSignatureRequest(OpenSignatureRequest request)
		{
			// Exactly one source is allowed: this check rejects neither being set, and the next
			// one rejects both.
			if (string.IsNullOrEmpty(request.SignatureFilePath) && string.IsNullOrEmpty(request.SignatureContent))
				throw new WebPkiException("A siganture file path or a signature content parameter must be passed", ErrorCodes.BadRequest);

			if (!string.IsNullOrEmpty(request.SignatureContent) && !string.IsNullOrEmpty(request.SignatureFilePath))
				throw new WebPkiException("The SignatureFilePath and SignatureContent parameters cannot be both set", ErrorCodes.InvalidParameter);

			if (!string.IsNullOrEmpty(request.SignatureFilePath) && !new FileInfo(request.SignatureFilePath!).Exists)
				throw new WebPkiException("File signature not found", ErrorCodes.InvalidParameter);

			// The arbitrator requirement applies only when Validate is true. Opening a signature
			// without validation may clear the policy arbitrators with an empty list.
			if (request.Validate && request.ClearPolicyTrustArbitrators && !request.TrustArbitrators.Any())
				throw new WebPkiException("If the ClearPolicyTrustArbitrators parameter is set, the TrustArbitrators cannot be empty", ErrorCodes.BadRequest);
		}

		/// <summary>
		/// Uses the same rule as the private PAdES check below: only the Brazil policy demands a
		/// non-empty arbitrator list.
		/// </summary>
		public static void CheckPadesPolicyArbitratorRequirement(PadesPolicies policy, List<TrustArbitratorModel> arbitrators)
		{
			if (policy== PadesPolicies.Brazil && !arbitrators.Any())
				throw new WebPkiException(
					string.Format(
						"The selected policy {0} requires a TrustArbitrator parameter",
						policy.ToString()),
					ErrorCodes.BadRequest);
		}

		/// <summary>
		/// The policy is nullable, and null matches neither value, so it passes without
		/// arbitrators.
		/// </summary>
		public static void CheckXmlPolicyArbitratorRequirement(XmlPolicies? policy, List<TrustArbitratorModel> arbitrators)
		{
			if (policy == XmlPolicies.Basic || policy == XmlPolicies.Brazil)
				if (!arbitrators.Any())
					throw new WebPkiException(
						string.Format(
							"The selected policy {0} requires a TrustArbitrator parameter",
							policy.ToString()),
						ErrorCodes.BadRequest);
		}

		public static void CheckCadesPolicyArbitratorRequirement(CadesPolicies policy, List<TrustArbitratorModel> arbitrators)
		{
			if (policy == CadesPolicies.Basic || policy == CadesPolicies.Brazil)
				if (!arbitrators.Any())
					throw new WebPkiException(
						string.Format(
							"The selected policy {0} requires a TrustArbitrator parameter",
							policy.ToString()),
						ErrorCodes.BadRequest);
		}

		/// <summary>
		/// A non-empty filePath wins and content is then ignored. Otherwise content is decoded as
		/// base64. If that fails and tryDecodeString is set, its UTF-8 bytes are returned; for
		/// example, "&lt;a/&gt;" is not valid base64 and comes back as its four UTF-8 bytes. With
		/// both arguments empty and content null, the UTF-8 fallback also throws.
		/// </summary>
		public static byte[] GetContent(string? filePath, string? content, bool tryDecodeString = false)
		{
			if (!string.IsNullOrEmpty(filePath))
			{
				return File.ReadAllBytes(filePath!);
			}
			else
			{
				try
				{
					// The bare catch sends any decode failure, not only malformed text, to the
					// fallback or to the NotBase64 error.
					return Convert.FromBase64String(content!);
				}
				catch
				{
					if (tryDecodeString)
					{
						return Encoding.UTF8.GetBytes(content!);
					}
					else
					{
						throw new WebPkiException("Could not decode base64 content", ErrorCodes.NotBase64);
					}
				}
			}
		}

		/// <summary>
		/// All five checks are turned off, so revocation, issuer signature, validity period, root
		/// trust and issuer are all left unverified.
		/// </summary>
		public static void ConfigureNoValidation(CertificateValidationOptions validationOptions)
		{
			validationOptions.ValidateRevocationStatus = false;
			validationOptions.ValidateIssuerSignature = false;
			validationOptions.ValidateValidity = false;
			validationOptions.ValidateRootTrust = false;
			validationOptions.ValidateIssuer = false;
		}

		public static ITrustArbitrator CreateTrustArbitrator(IEnumerable<TrustArbitratorModel>? model)
		{
			// The arbitrator starts empty and each model entry adds to it, so a null model yields
			// an arbitrator holding none.
			var ta = new LinkedTrustArbitrator();

			if (model is null)
			{
				Logger.Trace("No trust arbitrator set");

				return ta;
			}

			foreach (var arbitrator in model)
			{
				if (arbitrator.Type == TrustArbitratorTypes.Standard)
				{
					Logger.Trace($"Standard trust arbitrator set: {arbitrator.StandardArbitrator}");
					// Standard values not listed here are skipped silently, while an unknown
					// arbitrator type below aborts the whole build.
					switch (arbitrator.StandardArbitrator)
					{
						case StandardTrustArbitrators.PkiBrazil: ta.Add(TrustArbitrators.PkiBrazil); break;
						case StandardTrustArbitrators.PkiItaly: ta.Add(TrustArbitrators.PkiItaly); break;
						case StandardTrustArbitrators.PkiPeru: ta.Add(TrustArbitrators.PkiPeru); break;
						case StandardTrustArbitrators.Windows: ta.Add(TrustArbitrators.Windows); break;
						default: break;
					}
				}
				else if (arbitrator.Type == TrustArbitratorTypes.TrustedRoot)
				{
					if (arbitrator.TrustedRoot == null || arbitrator.TrustedRoot.Length == 0)
						throw new WebPkiException("TrustedRoot parameter cannot be empty for TrustArbitrator type " + arbitrator.Type.ToString(), ErrorCodes.BadRequest);

					try
					{
						// The bytes are first tried as a PKCS#7 certificate bag. On success the
						// whole bag is trusted and the loop moves on. Any failure falls through to
						// decoding a single certificate, whose errors are not caught.
						var store = Pkcs7CertificateStore.Decode(arbitrator.TrustedRoot); 
						ta.Add(new TrustedPkcs7Arbitrator(store));

						continue;
					} catch { }

					var rootCert = CommonUtil.DecodeCertificate(arbitrator.TrustedRoot);

					ta.Add(new TrustedRoots(rootCert));

					Logger.Trace("Trsuted root set: " + rootCert.SubjectDisplayName);
				}
				else if (arbitrator.Type == TrustArbitratorTypes.Tsl)
				{
					if (string.IsNullOrEmpty(arbitrator.TslUrl))
						throw new WebPkiException("TslUrl parameter cannot be empty for TrustArbitrator type " + arbitrator.Type.ToString(), ErrorCodes.BadRequest);

					if (arbitrator.TslRoot == null || arbitrator.TslRoot.Length == 0)
						throw new WebPkiException("TslRoot parameter cannot be empty for TrustArbitrator type " + arbitrator.Type.ToString(), ErrorCodes.BadRequest);

					// TslUrl must be an absolute URI, or the Uri constructor throws. TslRoot is
					// decoded as a single certificate.
					ta.Add(new TrustServiceList(new Uri(arbitrator.TslUrl!), CommonUtil.DecodeCertificate(arbitrator.TslRoot)));

					Logger.Trace("Trusted TSL set: " + arbitrator.TslUrl);
				}
				else
				{
					// Throwing here discards the arbitrators already added for earlier entries.
					throw new WebPkiException("Unknown trust arbitrator type " + arbitrator.Type.ToString(), ErrorCodes.InvalidParameter);
				}
			}

			return ta;
		}

		public static async Task<FileInfo> SaveSignedDocumentFileAsync(SignRequestBase request, byte[] signedDocument, string extensionDotPrefixed)
		{
			Logger.Trace("Saving signature file with mode " + request.Output.Mode.ToString());

			string? signedFilePath = null;

			// With Content input the auto name is empty, which matters only in dialog mode, since
			// the other file modes require FilePath.
			var autoFileName = string.IsNullOrEmpty(request.FilePath) ? string.Empty : getAutoSaveFileName(request.FilePath?? string.Empty, extensionDotPrefixed, request.Output.FileNameSuffix);

			if (request.Output.Mode == FileOutputModes.ModifyAutoSuffix)
			{
				var fileInfo = new FileInfo(request.FilePath!);
				signedFilePath = Path.Combine(fileInfo.Directory!.FullName, autoFileName);
				// Both automatic modes pass the candidate through
				// FileSystemUtil.GetNonExistingFileName; the path chosen in the dialog does not go
				// through it.
				signedFilePath = FileSystemUtil.GetNonExistingFileName(signedFilePath);
			}
			else if (request.Output.Mode == FileOutputModes.SaveInFolder)
			{
				// commonCheckSignRequest has already confirmed that this folder exists.
				signedFilePath = Path.Combine(request.Output.FolderPath!, autoFileName);
				signedFilePath = FileSystemUtil.GetNonExistingFileName(signedFilePath);
			}
			else if (request.Output.Mode == FileOutputModes.ModifyChoosingPath)
			{
				var filter = new FileFilterModel[]
				{
					new FileFilterModel
					{
						Description = "Signature File",
						Extension = extensionDotPrefixed
					}
				};

				// The dialog opens with the auto name, filtered to the signature's extension.
				signedFilePath = await UserInterface.SelectSaveFileAsync(
					request.Output.DialogTitle,
					autoFileName,
					extensionDotPrefixed,
					filter);

				// An empty or null result is taken as cancellation and reported as UserCancelled.
				if (string.IsNullOrEmpty(signedFilePath))
				{
					throw new WebPkiException(Localization.GetString(Localization.Messages.UserCancelled), ErrorCodes.UserCancelled);
				}
			}
			else
			{
				// ReturnContent passes the request checks but lands here, so this method only
				// serves the three file-writing modes.
				throw new WebPkiException("Unknown output mode: " + request.Output.Mode.ToString(), ErrorCodes.InvalidParameter);
			}

			// WriteAllBytes replaces any existing file at the chosen path.
			File.WriteAllBytes(signedFilePath!, signedDocument);

			return new FileInfo(signedFilePath!);
		}

		/// <summary>
		/// Returns null when no TSA is configured. Otherwise the URL must parse as an absolute URI,
		/// and the authentication method decides which constructor is used.
		/// </summary>
		public static TimestampRequester? CreateTimestampRequester(SignRequestBase request)
		{
			if (request.TimestampRequester is null)
				return null;

			if (!Uri.TryCreate(request.TimestampRequester?.Url, UriKind.Absolute, out var uri))
				throw new WebPkiException("Bad TSA URI: " + request.TimestampRequester?.Url, ErrorCodes.InvalidParameter);

			// A missing authentication block and the None method both produce an unauthenticated
			// requester.
			if (request.TimestampRequester!.Authentication is null)
				return new TimestampRequester(uri);

			var auth = request.TimestampRequester!.Authentication!;
			if (auth.Method == AuthenticationMethods.None)
			{
				return new TimestampRequester(uri);
			}
			else if (auth.Method == AuthenticationMethods.Basic)
			{
				// Only null is rejected, so empty username and password strings are accepted.
				if (auth.Username == null || auth.Password == null)
					throw new WebPkiException("A username and password must be passed for TSA Basic authentication", ErrorCodes.BadRequest);
				return new TimestampRequester(uri, auth.Username, auth.Password);
			}
			else if (auth.Method == AuthenticationMethods.BearerToken)
			{
				// The token must be non-null and non-empty.
				if (string.IsNullOrEmpty(auth.BearerToken))
					throw new WebPkiException("A bearer token must be passed for TSA BearerToken authentication", ErrorCodes.BadRequest);
				return new TimestampRequester(uri, auth.BearerToken);
			}
			else if (auth.Method == AuthenticationMethods.MutualSSL)
			{
				if (auth.CertificateThumbprint == null || auth.CertificateThumbprint.Length == 0)
					throw new WebPkiException("A client certificate must be passed for TSA Mutual authentication", ErrorCodes.BadRequest);

				// The client certificate is found in KeyStore.Instance by its thumbprint.
				var cert = KeyStore.Instance.LocateCertificate(auth.CertificateThumbprint!, null, false);
				return new TimestampRequester(uri, cert);
			}
			else
			{
				throw new WebPkiException($"Unknown TSA authentication method: {auth.Method}", ErrorCodes.InvalidParameter);
			}
		}

		#region Private methods

		/// <summary>
		/// Holds the rules every sign request must meet, whatever its format. Each format's Check
		/// method calls it together with its own arbitrator check.
		/// </summary>
		private static void commonCheckSignRequest(SignRequestBase request)
		{
			// Exactly one source is allowed: this rejects neither, and the next check rejects
			// both.
			if (string.IsNullOrEmpty(request.Content) && string.IsNullOrEmpty(request.FilePath))
				throw new WebPkiException("A FilePath or Content parameter must be passed", ErrorCodes.BadRequest);

			if (!string.IsNullOrEmpty(request.Content) && !string.IsNullOrEmpty(request.FilePath))
				throw new WebPkiException("The FilePath and Content parameters cannot be both set", ErrorCodes.InvalidParameter);

			if (!string.IsNullOrEmpty(request.FilePath) && !new FileInfo(request.FilePath!).Exists)
				throw new WebPkiException("File to sign not found", ErrorCodes.InvalidParameter);

			// Only null is rejected; an empty thumbprint array passes.
			if (request.CertificateThumbprint == null)
				throw new WebPkiException("The CertificateThumbprint parameter cannot be empty", ErrorCodes.BadRequest);

			if (request.Output == null)
				throw new WebPkiException("The Output parameter cannot be empty", ErrorCodes.BadRequest);

			// Both automatic modes build the output name from the input file, so they need
			// FilePath. SaveInFolder also needs an existing target folder.
			switch (request.Output!.Mode)
			{
				case FileOutputModes.ModifyAutoSuffix:
					if (string.IsNullOrEmpty(request.FilePath))
						throw new WebPkiException($"The {FileOutputModes.ModifyAutoSuffix} output mode can only be used when using a FilePath as input, not Content", ErrorCodes.InvalidParameter);
					break;
				case FileOutputModes.SaveInFolder:
					if (string.IsNullOrEmpty(request.FilePath))
						throw new WebPkiException($"The {FileOutputModes.SaveInFolder} output mode can only be used when using a FilePath as input, not Content", ErrorCodes.InvalidParameter);

					if (string.IsNullOrEmpty(request.Output.FolderPath))
						throw new WebPkiException("The Output.FolderPath parameter cannot be empty when using Output.Mode = SaveInFolder", ErrorCodes.BadRequest);

					if (!Directory.Exists(request.Output.FolderPath))
						throw new WebPkiException("Directory not found: " + request.Output.FolderPath, ErrorCodes.InvalidParameter);
					break;
				// The dialog and returned-content modes need nothing more here.
				case FileOutputModes.ModifyChoosingPath:
				case FileOutputModes.ReturnContent:
					break;
				default:
					throw new WebPkiException("Unknown output mode : " + request.Output.Mode.ToString(), ErrorCodes.InvalidParameter);
			}

			// Clearing the policy arbitrators requires at least one supplied arbitrator, and here
			// this applies whether or not anything validates.
			if (request.ClearPolicyTrustArbitrators && !request.TrustArbitrators.Any())
				throw new WebPkiException("If the ClearPolicyTrustArbitrators parameter is set, the TrustArbitrators cannot be empty", ErrorCodes.BadRequest);
		}

		private static string getAutoSaveFileName(
			string fileName,
			string extensionDotPrefixed,
			string? autoSaveSuffix = null)
		{
			var fileInfo = new FileInfo(fileName);
			var fileNameWithoutExtension = fileInfo.GetFileNameWithoutExtension();
			// The suffix defaults to "-signed" when it is null or empty. For example, a base name
			// "report" with ".p7s" and no suffix gives "report-signed.p7s", and with suffix "_s"
			// it gives "report_s.p7s".
			var newFileName = fileNameWithoutExtension + (string.IsNullOrEmpty(autoSaveSuffix) ? "-signed" : autoSaveSuffix) + extensionDotPrefixed;
			return newFileName;
		}

		private static void checkPadesPolicyArbitratorRequirement(PadesPolicies policy, List<TrustArbitratorModel> arbitrators)
		{
			// Only the Brazil PAdES policy requires arbitrators; every other PAdES policy passes.
			if (policy == PadesPolicies.Brazil)
				if (!arbitrators.Any())
					throw new WebPkiException(
						string.Format(
							"The selected policy {0} requires a TrustArbitrator parameter",
							policy.ToString()),
						ErrorCodes.BadRequest);
		}

		private static void checkXmlPolicyArbitratorRequirement(XmlPolicies? policy, List<TrustArbitratorModel> arbitrators)
		{
			// A null policy matches neither value, so it passes without arbitrators.
			if (policy == XmlPolicies.Basic || policy == XmlPolicies.Brazil)
				if (!arbitrators.Any())
					throw new WebPkiException(
						string.Format(
							"The selected policy {0} requires a TrustArbitrator parameter", 
							policy.ToString()),
						ErrorCodes.BadRequest);
		}

		private static void checkCadesPolicyArbitratorRequirement(CadesPolicies policy, List<TrustArbitratorModel> arbitrators)
		{
			// The Basic and Brazil CAdES policies both need at least one arbitrator in the list.
			if (policy == CadesPolicies.Basic || policy == CadesPolicies.Brazil)
				if (!arbitrators.Any())
					throw new WebPkiException(
						string.Format(
							"The selected policy {0} requires a TrustArbitrator parameter",
							policy.ToString()),
						ErrorCodes.BadRequest);
		}

		#endregion
	}
}
