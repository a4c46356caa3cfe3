/*
 * Keeps one remote signature open across two requests: Start checks the request, encrypts and
 * stores its inputs under a key made for this process, creates a ClientSideSignature, and returns
 * a token that holds that signature's id and the key. The key is never kept on the entity, so
 * every accessor that reads or writes a blob or an encrypted column has to be given it.
 * CompleteAsync decodes the token and reloads the process. It then rebuilds the matching PAdES,
 * CAdES or XML signer from the stored inputs plus the client's precomputed signature, and records
 * transactions and events. Finally it releases the blobs and deletes the rows.
 * generateToSignBytesAsync holds the signer setup that the certificate path and the test path of
 * Start share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using NLog;
using System.Xml;

using Melsano.TelreTo.Site.Classes.BlobStorage;
using Melsano.BStamper.Api;
using Melsano.CommonWebApi;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Pki.Stores;
using Melsano.Pki.Xml;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.CommonEntityFramework;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes {

	/// <summary>
	/// Entity row for one pending signature. Several NotMapped model properties are backed by JSON
	/// string columns, and the blobs and the callback argument are encrypted with the key carried
	/// in the token.
	/// </summary>
	public class SignatureProcess {

		internal const string ClassId = "4czkZc7LZ6P7oK++tyi37Wd652RvyShq77HTvZmn8Qyh8EA4Twr12oQc9UqkQkLx9vacDLEdMFjZSjTLYAP/GRfzxcqLsB4W55RLWbYqCVClewOjR9u/yO5z/LtA9Hjuptb1QrmoR8Jy6D3eUUxibLGfUK2khSONYIj2ZiTBvQMvao01NRAGo9lQGQ17phBT+YAnR8+xas3sNFt5EX+H27JtQ1ey+1jty5ec4W5KnCJbnaoVbn/FnI40g3o2ZwDISGqFApJd6jXSADyIfaDg+Czhmv8OaVNBZd7t5/agZjt8ydXRCEkUHoTsWh5JhsUWrCss1Prshae8qkPAaHKnEVpyj192984PB82gvv5pXmKVhWofycytjwA1zR0+e6JCJIucORYKMA6iJUNMXd3/67vW9E/j3QP4IFUHy+YLLCPNXeUishGab8BxwvyVNAvz1J/EFSO4ELW+KgapyUwX7pbt9eNJsjLkkmZwoJCwslTcyaOHWurqPJt9xpuUM676mgnLsrCmX0etN/I6HV0GGeF/JMhtle2OPRJ7xAJGqyiyynQyHrpoX5x/wD/89ezCRGr7SLND4BgIv/iPg6rLUaQDNQnKJ55iZ3kO4Ts8y+H4ebnRY1ripRawz8QFt+sOFvaK0CVU+rBDUs5/B4955lfMHXLct3Ql09AiQTAApgWortLxtAPaqPPiI8V1hnt3KI1AfSVaCVa97wdSToPbL5NnxwycaQpCCvJhPrxC+OuMQz6mU6+wM2LS/Ogom36vPLxFchK5O/1isqrRxcQQVCBwOdBGAtikO15P4be38OixDLnFx/GHmnZXLub7GX6S39GqGDLiV8bU4hZ2HpNcg4n1Ivx4ulRysU1a32GfG/48+wIuywaGx2aPC138As38eaahwl0ywsYFP+/OMWzjStaAQ3V8KMQRqLE7cOjgR6dFIJHFpuw07Nrc5DQ8q4Np2+P/8HKE3c1Y8LuJXuMwv7YpwrAJxE4NjZAcNg8xUNatL1pOWmUE/fjjIlBih6RZO99Ve4yyPe2Ctn87Ioy5CL1c7xBDNErCZv6D99wBpLWGJ0JAjBjgZN+Gh0EmUANdbpTU3ubA9/XeGRIWplWMu5jomnFKgzVGhkYUz4PYoMeOQosD5o3VVEGnmSafGjtsvLKV12cstXM+neflblNo9CWdP0k/21iWiWSOQ+rvC03CQnpXJGsJz4tPiCnAV31rmlOF3t+XYkfLoR4TMvLCgvkSY/IAYko7QXxJGfuBRDumlnlYLeAovySy9qpgzfLl7XKZSrmVH3cVuaMCMNERLMtxZfso4eY30j0ETUf3lilcaTL9psHOIvM0uGP8Yu9PEJJt8MocxLh2dikRO+i/mEY8eV0ypwzNHu7WsYIqfMZ3sZCqtC1kLjNGpaVF7vTcnoVEFoOC97dKzv9KZNtjZN0yMsu0N7Onv0CF0Z180cHbRycmQinuJjemTe4gruXqNs/uapmglV2g8HwrGSHBcpXs4tV8CRnZZcK6XprP32FkIARPAc6CoS4cnbneRgayFGHwl2MBsbC7j6DBw7lZ/hN9+I0=";

		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		#region Times and Db entities
		/// <summary>
		/// Static and settable, so it is shared by every process. Here it is read only into the
		/// timeout details text.
		/// </summary>
		public static TimeSpan TimeToComplete { get; set; } = TimeSpan.FromHours(1);

		[Key]
		public Guid Id { get; set; }

		public Guid SignaturePolicyId { get; set; }

		public virtual SignaturePolicy SignaturePolicy { get; set; }

		/// <summary>
		/// Null means no explicit choice; determineEncapsulateContent then decides from the co-sign
		/// CMS or from the presence of content.
		/// </summary>
		public bool? CadesEncapsulateContent { get; set; }

		/// <summary>
		/// Holds the one-character code that EnumEncoding gives for Type; the enum itself is not
		/// mapped.
		/// </summary>
		[Required]
		[FixedLength(1)]
		[NonUnicode]
		public string TypeCode { get; set; }

		[NotMapped]
		public SignatureTypes Type {
			get {
				return EnumEncoding.GetValue<SignatureTypes>(TypeCode);
			}
			set {
				TypeCode = EnumEncoding.GetCode<SignatureTypes>(value);
			}
		}

		/// <summary>
		/// Three-character code of XmlType; it stays null for PAdES and CAdES processes.
		/// </summary>
		[FixedLength(3)]
		[NonUnicode]
		public string XmlTypeCode { get; set; }

		[NotMapped]
		public XmlSignatureTypes? XmlType {
			get {
				// A null code maps back to a null enum, so non-XML rows read as no XML type.
				return (XmlTypeCode == null ? (XmlSignatureTypes?)null : EnumEncoding.GetValue<XmlSignatureTypes>(XmlTypeCode));
			}
			set {
				XmlTypeCode = value.HasValue ? EnumEncoding.GetCode<XmlSignatureTypes>(value.Value) : null;
			}
		}

		[Required]
		public string UserId { get; set; }

		public virtual ApplicationUser User { get; set; }

		/// <summary>
		/// The id of this ClientSideSignature is the id inside the token, which is how
		/// CompleteAsync finds the process again.
		/// </summary>
		public Guid? ClientSideSignatureId { get; set; }

		public virtual ClientSideSignature ClientSideSignature { get; set; }

		public Guid? SecurityContextId { get; set; }

		public virtual SecurityContext SecurityContext { get; set; }

		public DateTime StartDateUtc { get; set; }

		[NotMapped]
		public DateTimeOffset StartDate {
			get {
				// The stored value is treated as UTC. The setter converts any offset first, so
				// 10:00 at -03:00 is stored as 13:00.
				return new DateTimeOffset(StartDateUtc, TimeSpan.Zero);
			}
			set {
				StartDateUtc = value.UtcDateTime;
			}
		}

		public string IdResolutionTableJson { get; set; }

		/// <summary>
		/// Each get deserializes a fresh object, so changing the returned model in place is not
		/// saved; assign it back to update the JSON.
		/// </summary>
		[NotMapped]
		public XmlIdResolutionTableModel IdResolutionTableModel {
			get {
				if (string.IsNullOrEmpty(IdResolutionTableJson)) {
					return null;
				}
				return JsonConvert.DeserializeObject<XmlIdResolutionTableModel>(IdResolutionTableJson);
			}
			set {
				if (value == null) {
					IdResolutionTableJson = null;
				} else {
					IdResolutionTableJson = JsonConvert.SerializeObject(value);
				}
			}
		}

		/// <summary>
		/// Unlike the online resource URI, this URI is stored as plain text.
		/// </summary>
		public string XmlDetachedResourceUri { get; set; }

		public Guid? XmlBlobId { get; set; }

		public virtual StoredBlob XmlBlob { get; set; }

		/// <summary>
		/// A null xml releases the current blob reference and clears the link. Otherwise the
		/// content is encrypted with the key and written into the existing blob or a new one. With
		/// setTransactionInfoSha1 set, the hash becomes the SHA-1 of the raw XML, or null when the
		/// user doesn't store transaction details. User must be loaded for that branch.
		/// </summary>
		public async Task SetXmlAsync(ApplicationDbContext dbContext, byte[] xml, byte[] key, bool setTransactionInfoSha1) {
			if (xml == null) {
				XmlBlob?.ReleaseReference();
				XmlBlob = null;
				if (setTransactionInfoSha1) {
					TransactionInfoHash = null;
				}
			} else {
				XmlBlob = await Global.Storage.StoreOrOverwriteEncryptedAsync(dbContext, XmlBlob, xml, key, new BlobCreationOptions() {
					AutoReference = true,
					Details = "Xml to sign"
				});
				if (setTransactionInfoSha1) {
					TransactionInfoHash = (User.StoreTransactionDetails ? DigestAlgorithm.SHA1.ComputeHash(xml) : null);
				}
			}
		}

		/// <summary>
		/// Returns null when no XML was stored. The key must be the one that SetXmlAsync used,
		/// which is the token key.
		/// </summary>
		public async Task<byte[]> GetXmlAsync(byte[] key) {
			if (XmlBlob == null) {
				return null;
			}
			return await Global.Storage.GetContentAsync(XmlBlob, key);
		}


		/// <summary>
		/// The object is primary and the JSON is produced from it on every read, so in-place
		/// changes to PadesOptions are saved. EF loading the column runs the setter, which rebuilds
		/// the object.
		/// </summary>
		[NotMapped]
		public PadesSignatureOptions PadesOptions { get; set; }
		public string PadesOptionsJson {
			get {
				if (PadesOptions != null) {
					return JsonConvert.SerializeObject(PadesOptions);
				}
				return null;
			}
			set {
				PadesOptions = (value == null ? null : JsonConvert.DeserializeObject<PadesSignatureOptions>(value));
			}
		}

		[NotMapped]
		public PolicyOptions PolicyOptions { get; set; }
		/// <summary>
		/// Persisted form of PolicyOptions. It works like PadesOptionsJson: serialized on read and
		/// deserialized on assignment.
		/// </summary>
		public string PolicyOptionsJson {
			get {
				if (this.PolicyOptions != null) {
					return JsonConvert.SerializeObject(this.PolicyOptions);
				}
				return null;
			}
			set {
				this.PolicyOptions = (value == null ? null : JsonConvert.DeserializeObject<PolicyOptions>(value));
			}
		}


		public Guid? DataToSignBlobId { get; set; }

		public virtual StoredBlob DataToSignBlob { get; set; }

		// setTransactionInfoSha1 - hint so we won't compute SHA1 if we already have it computed
		public async Task SetDataToSignAsync(ApplicationDbContext dbContext, RequestFile dataToSign, byte[] key, bool setTransactionInfoSha1) {
			// Set-once input: a null file throws, and a second call throws because the blob is
			// already linked. The hash comes from the file's own SHA-1 property instead of hashing
			// the bytes again.
			if (dataToSign == null) {
				throw new ArgumentNullException("dataToSign");
			}
			if (this.DataToSignBlob != null) {
				throw new InvalidOperationException("DataToSign already set");
			}
			// The RequestFile produces the blob under the process key. The result is one of the
			// four references that Cleanup releases.
			DataToSignBlob = await dataToSign.StoreOrReferenceAsync(dbContext, key);
			if (setTransactionInfoSha1) {
				// When the user doesn't store transaction details, the hash is forced to null,
				// whatever the file holds.
				TransactionInfoHash = (User.StoreTransactionDetails ? dataToSign.ThumbprintSHA1IfLoaded : null);
			}
		}

		/// <summary>
		/// Null when no content was stored, for example a CAdES signature over data hashes only or
		/// an XML signature that is not detached.
		/// </summary>
		public async Task<byte[]> GetDataToSignAsync(byte[] key) {
			if (DataToSignBlob == null) {
				return null;
			}
			return await Global.Storage.GetContentAsync(DataToSignBlob, key);
		}

		public Guid? PadesTransferDataBlobId { get; set; }

		public virtual StoredBlob PadesTransferDataBlob { get; set; }
		/// <summary>
		/// Same store-or-overwrite and release-on-null rules as SetXmlAsync, but it never touches
		/// TransactionInfoHash. Generation fills it, and CompleteAsync reads it back for PAdES and
		/// XML.
		/// </summary>
		public async Task SetTransferDataAsync(ApplicationDbContext dbContext, byte[] padesTransferData, byte[] key) {
			if (padesTransferData == null) {
				PadesTransferDataBlob?.ReleaseReference();
				PadesTransferDataBlob = null;
			} else {
				PadesTransferDataBlob = await Global.Storage.StoreOrOverwriteEncryptedAsync(dbContext, PadesTransferDataBlob, padesTransferData, key, new BlobCreationOptions() {
					AutoReference = true,
					Details = "PAdES transfer data"
				});
			}
		}
		public async Task<byte[]> GetTransferDataAsync(byte[] key) {
			if (PadesTransferDataBlob == null) {
				return null;
			}
			return await Global.Storage.GetContentAsync(PadesTransferDataBlob, key);
		}

		/// <summary>
		/// The 256-byte limit applies to the encrypted bytes, not to the length of the plain
		/// string.
		/// </summary>
		[MaxLength(256)]
		public byte[] CallbackArgument { get; set; }
		/// <summary>
		/// Encrypted with the process key, so only a holder of the token can read it back.
		/// CompleteAsync decrypts it into the result model.
		/// </summary>
		public void SetCallbackArgument(string callbackArgument, byte[] key) {
			if (callbackArgument == null) {
				CallbackArgument = null;
			} else {
				CallbackArgument = Crypto.EncryptString(callbackArgument, key);
			}
		}
		public string GetCallbackArgument(byte[] key) {
			if (CallbackArgument == null) {
				return null;
			}
			return Crypto.DecryptString(CallbackArgument, key);
		}

		/// <summary>
		/// 20 bytes is the length of a SHA-1 digest, the only hash the setters put here.
		/// </summary>
		[FixedLength(20)]
		public byte[] TransactionInfoHash { get; set; }
		public string TransactionInfoHashHex {
			get {
				// Renders the 20 bytes as 40 hex characters, or as an empty string when no hash
				// was kept, so the details text still formats.
				return (TransactionInfoHash == null ? "" : Util.ConvertToHexString(TransactionInfoHash, false));
			}
		}


		public Guid? CadesCmsToCoSignBlobId { get; set; }

		public virtual StoredBlob CadesCmsToCoSignBlob { get; set; }

		// setTransactionInfoSha1 - hint so we won't compute SHA1 if we already have it computed
		public async Task SetCadesCmsToCoSignAsync(ApplicationDbContext dbContext, RequestFile cmsToCoSign, byte[] key, bool setTransactionInfoSha1) {
			// Same set-once rules as SetDataToSignAsync. Start passes setTransactionInfoSha1 as
			// false when a content file was also given, so the content's hash is the one kept.
			if (cmsToCoSign == null) {
				throw new ArgumentNullException("cmsToCoSign");
			}
			if (this.CadesCmsToCoSignBlob != null) {
				throw new InvalidOperationException("CMS to co-sign already set");
			}
			CadesCmsToCoSignBlob = await cmsToCoSign.StoreOrReferenceAsync(dbContext, key);
			if (setTransactionInfoSha1) {
				TransactionInfoHash = (User.StoreTransactionDetails ? cmsToCoSign.ThumbprintSHA1IfLoaded : null);
			}
		}

		/// <summary>
		/// Returns the co-sign CMS bytes, or null when none was given. Generation and completion
		/// both reopen the CMS from these bytes.
		/// </summary>
		public async Task<byte[]> GetCadesCmsToCoSignAsync(byte[] key) {
			if (CadesCmsToCoSignBlob == null) {
				return null;
			}
			return await Global.Storage.GetContentAsync(CadesCmsToCoSignBlob, key);
		}
        /// <summary>
        /// Read only while generating the bytes to sign, where XmlElementSigner needs it to locate
        /// the element.
        /// </summary>
        public string XmlElementToSignId { get; set; }


		/// <summary>
		/// The online resource URI is stored encrypted as bytes, not as text.
		/// </summary>
		public byte[] XmlOnlineResourceToSignUri { get; set; }
		// setTransactionInfoSha1 - hint so we won't compute SHA1 if we already have it computed
		public void SetXmlOnlineResourceToSignUri(string uri, byte[] key, bool setTransactionInfoSha1) {
			// A null URI clears the stored bytes and, if asked, the hash. A URI is encrypted with
			// the key, and its hash is the SHA-1 of its UTF-8 bytes, which is the "resource URI
			// SHA-1" in the transaction label.
			if (uri == null) {
				XmlOnlineResourceToSignUri = null;
				if (setTransactionInfoSha1) {
					TransactionInfoHash = null;
				}
			} else {
				XmlOnlineResourceToSignUri = Crypto.EncryptString(uri, key);
				if (setTransactionInfoSha1) {
					TransactionInfoHash = (User.StoreTransactionDetails ? DigestAlgorithm.SHA1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(uri)) : null);
				}
			}
		}
		/// <summary>
		/// Decrypts with the token key; it is null when no URI was set.
		/// </summary>
		public string GetXmlOnlineResourceToSignUri(byte[] key) {
			if (XmlOnlineResourceToSignUri == null) {
				return null;
			}
			return Crypto.DecryptString(XmlOnlineResourceToSignUri, key);
		}

		/// <summary>
		/// Optional id for the signature element that the XML signer creates.
		/// </summary>
		public string XmlSignatureElementId { get; set; }

		public string XmlSignatureElementLocationJson { get; set; }

		[NotMapped]
		public XmlElementLocationModel XmlSignatureElementLocationModel {
			get {
				if (string.IsNullOrEmpty(XmlSignatureElementLocationJson)) {
					return null;
				}
				return JsonConvert.DeserializeObject<XmlElementLocationModel>(XmlSignatureElementLocationJson);
			}
			set {
				if (value == null) {
					XmlSignatureElementLocationJson = null;
				} else {
					XmlSignatureElementLocationJson = JsonConvert.SerializeObject(value);
				}
			}
		}

		[NotMapped]
		public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
		public string DataHashesJson {
			get {
				if (DataHashes != null) {
					return JsonConvert.SerializeObject(DataHashes);
				}
				return null;
			}
			set {
				DataHashes = (value == null ? null : JsonConvert.DeserializeObject<List<DigestAlgorithmAndValueModel>>(value));
			}
		}

        #endregion

		#region Transaction operations

		/// <summary>
		/// First half of the flow. It validates the request, builds the entity, stores the inputs
		/// under one key, and issues a token. With a certificate it computes the bytes to sign at
		/// once; without one it runs a trial generation so that input errors show up now. The
		/// entity is saved only after all of that succeeds. Failures inside the try are recorded as
		/// exception events and rethrown.
		/// </summary>
		public static async Task<StartResult> Start(ApplicationDbContext dbContext, ApplicationUser user, StartRequest request, ClientLibHeaderInformation userAgent) {
			// These argument checks and the type switch run before the try, so their failures are
			// not recorded as events.
			if (dbContext == null || user == null || request == null) {
				throw new ArgumentNullException();
			}

			if (request.SignaturePolicyId == Guid.Empty) {
				throw new ArgumentException("The SignaturePolicyId cannot be empty");
			}
			// PAdES has no other input to sign, so the PDF is mandatory. CAdES and XML are checked
			// later by their own helpers.
			if (request.SignatureType == SignatureTypes.Pades && request.FileToSign == null) {
				throw new ArgumentException("The ContentToSign cannot be null when SignatureType is Pades");
			}

			Operations signatureStartedOperation;
			switch (request.SignatureType) {
				case SignatureTypes.Pades:
					signatureStartedOperation = Operations.PadesSignatureStarted;
					break;
				case SignatureTypes.Cades:
					signatureStartedOperation = Operations.CadesSignatureStarted;
					break;
				case SignatureTypes.Xml:
					signatureStartedOperation = Operations.XmlSignatureStarted;
					break;
				default:
					throw new ArgumentException("Invalid signature type: " + request.SignatureType);
			}

			try {

				// Only CAdES needs the CMS parsed here, so checkCadesParameters can see whether it
				// carries encapsulated content. A CMS that fails to parse throws inside the try
				// and is recorded.
				var cmsToCoSign = (request.SignatureType == SignatureTypes.Cades && request.CadesCmsToCoSign != null ? Melsano.Pki.Cades.CadesSignature.Open(await request.CadesCmsToCoSign.GetContentAsync()) : null);

				if (request.SignatureType == SignatureTypes.Cades) {
					// Check parameters
					checkCadesParameters(request, cmsToCoSign);
				} else if (request.SignatureType == SignatureTypes.Xml) {
					checkXmlParameters(request);
				}

				logger.Trace($"Performing initial computations - securityContextId: {request.SecurityContextId}, signaturePolicyId: {request.SignaturePolicyId}, signatureType: {request.SignatureType}");

				SecurityContext securityContext = null;
				if (request.SecurityContextId != null) {
					// The security context is optional and is looked up with the user's id as well
					// as its own.
					securityContext = await dbContext.GetSecurityContextAsync(request.SecurityContextId.Value, user.Id);
				}

				var policy = await dbContext.GetSignaturePolicyAsync(request.SignaturePolicyId);

				// Only IgnoreRevocationStatusUnknown goes into PolicyOptions. The remaining
				// options are set per signature type below.
				var signatureProcess = new SignatureProcess() {
					Id = Guid.NewGuid(),
					User = user,
					StartDate = DateTimeOffset.Now,
					Type = request.SignatureType,
					SignaturePolicy = policy,
					SecurityContext = securityContext,
					PolicyOptions = new PolicyOptions() {
						IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown
					}
				};

				// The file's existing blob key is reused when it has one; otherwise a new key is
				// made. That same key encrypts every blob and the callback argument of this
				// process and is then put in the token, so the token alone unlocks all of them.
				var key = (request.FileToSign?.BlobKey != null ? request.FileToSign.BlobKey : Crypto.GenerateKey());

				signatureProcess.SetCallbackArgument(request.CallbackArgument, key);

				if (request.SignatureType == SignatureTypes.Pades) {
					// setTransactionInfoSha1 is true, so the hash recorded for PAdES is the SHA-1
					// of the original PDF.
					await signatureProcess.SetDataToSignAsync(dbContext, request.FileToSign, key, true);
					signatureProcess.PadesOptions = new PadesSignatureOptions(request);
				} else if (request.SignatureType == SignatureTypes.Cades) {
					// Exactly one input supplies the hash. With a file and a co-sign CMS, the
					// file's SHA-1 is kept and the CMS is stored without hashing. With only a CMS,
					// its SHA-1 is kept. With only data hashes, nothing is stored and the hash
					// stays null.
					if (request.FileToSign != null) {
						await signatureProcess.SetDataToSignAsync(dbContext, request.FileToSign, key, true);
						if (request.CadesCmsToCoSign != null) {
							await signatureProcess.SetCadesCmsToCoSignAsync(dbContext, request.CadesCmsToCoSign, key, false);
						}
					} else if (request.CadesCmsToCoSign != null) {
						await signatureProcess.SetCadesCmsToCoSignAsync(dbContext, request.CadesCmsToCoSign, key, true);
					}
					signatureProcess.CadesEncapsulateContent = request.CadesEncapsulateContent;
					// Kept for generation and completion, which choose a digest from this list
					// that fits the policy.
					signatureProcess.DataHashes = request.DataHashes;
				} else if (request.SignatureType == SignatureTypes.Xml) {
					signatureProcess.XmlType = request.XmlSignatureType;
					signatureProcess.XmlSignatureElementId = request.SignatureElementId;
					signatureProcess.XmlSignatureElementLocationModel = request.SignatureElementLocation;

					// The hashed input differs by XML type: the XML itself for full and element
					// signatures; the resource file for detached ones, where the XML is stored
					// without a hash; and for online resources the XML if given, otherwise the
					// URI.
					if (request.XmlSignatureType == XmlSignatureTypes.FullXml) {
						await signatureProcess.SetXmlAsync(dbContext, request.Xml, key, true);
					} else if (request.XmlSignatureType == XmlSignatureTypes.XmlElement) {
						await signatureProcess.SetXmlAsync(dbContext, request.Xml, key, true);
                        signatureProcess.XmlElementToSignId = request.ElementToSignId;
						signatureProcess.IdResolutionTableModel = request.IdResolutionTable;
					} else if (request.XmlSignatureType == XmlSignatureTypes.DetachedResource) {
						await signatureProcess.SetDataToSignAsync(dbContext, request.FileToSign, key, true);
						await signatureProcess.SetXmlAsync(dbContext, request.Xml, key, false);
						signatureProcess.XmlDetachedResourceUri = request.DetachedResourceUri;
					} else if (request.XmlSignatureType == XmlSignatureTypes.OnlineResource) {
						if (request.Xml != null) {
							await signatureProcess.SetXmlAsync(dbContext, request.Xml, key, true);
							signatureProcess.SetXmlOnlineResourceToSignUri(request.OnlineResourceToSignUri, key, false);
						} else {
							signatureProcess.SetXmlOnlineResourceToSignUri(request.OnlineResourceToSignUri, key, true);
						}
					} else {
						throw new NotImplementedException();
					}

				} else {
					throw new NotImplementedException();
				}

				// Create the stored ClientSideSignature
				signatureProcess.ClientSideSignature = ClientSideSignature.Create();

				Token token = new Token(signatureProcess.ClientSideSignature.Id, key);


				StartResult result = new StartResult() {
					Token = token.Value
				};
				try {
					// With a certificate supplied, the bytes to sign are computed now and
					// returned. The certificate is then locked so it cannot be replaced before
					// completion.
					if (request.Certificate != null) {
						// generate data to sign 
						var certificate = await signatureProcess.GenerateToSignBytesAsync(dbContext, key, request.Certificate);
						result.Certificate = certificate.ToModel();
						result.ToSignData = signatureProcess.ClientSideSignature.ToSignData;
						result.ToSignHash = signatureProcess.ClientSideSignature.ToSignHash;
						result.DigestAlgorithmOid = signatureProcess.ClientSideSignature.DigestAlgorithm.Oid;
						signatureProcess.ClientSideSignature.CertificateIsReadOnly = true;
					} else {
						// Runs generation with a simulator certificate and discards the result, so
						// a bad PDF, bad XML or missing data hashes fail the start instead of the
						// completion.
						await signatureProcess.TestToSignBytesGenerationAsync(key);
						// after this request, clients are allowed to set the certificate on the ClientSideSignature
						signatureProcess.ClientSideSignature.CertificateIsReadOnly = false;
					}
				} catch (System.Security.Cryptography.CryptographicException ex) {
					// In XML element signature: If the XmlElementId does not point to an element on the XML, an exception with message
					// "Malformed reference element" is thrown.
					if (request.SignatureType == SignatureTypes.Xml && request.XmlSignatureType == XmlSignatureTypes.XmlElement && ex.Message.Contains("Malformed reference element")) {
						// Only the XML element case with this message becomes an InvalidParameter
						// error naming the missing id. Every other cryptographic error is rethrown
						// unchanged.
						throw new TelreToException(ErrorCodes.InvalidParameter, "No element with ID \"" + request.ElementToSignId + "\" was found on the XML");
					}
					throw;
				} catch (PasswordProtectedPdfException ex) {
					throw new TelreToException(ErrorCodes.PdfPasswordError, "Error with PDF password", ex);
				}

				// The entity is attached only after generation succeeded, and the save below
				// commits it together with the success event.
				dbContext.SignatureProcesses.Add(signatureProcess);


				Event.InsertSuccess(dbContext, user.Id, signatureStartedOperation, userAgent,
					"SecurityContextId: {0}, SignaturePolicyId: {1}",
					request.SecurityContextId, request.SignaturePolicyId);

				logger.Trace($"Persisting changes - securityContextId: {request.SecurityContextId}, signaturePolicyId: {request.SignaturePolicyId}, signatureType: {request.SignatureType}");
				await dbContext.SaveChangesAsync();
				logger.Trace($"Changes persisted - securityContextId: {request.SecurityContextId}, signaturePolicyId: {request.SignaturePolicyId}, signatureType: {request.SignatureType}");

				return result;
			} catch (Exception ex) {
				// This event call takes no context, so the failure record does not depend on the
				// context's pending changes, which are never saved on this path.
				await Event.InsertDirectExceptionAsync(user.Id, signatureStartedOperation, userAgent, ex);
				throw;
			}
		}

		/// <summary>
		/// Rules: a content file and data hashes cannot both be given. When content will be
		/// encapsulated, it must come from the file or from the co-sign CMS. Otherwise, data hashes
		/// are also enough. For example, a co-sign CMS without content, no file and no hashes fails
		/// with the CMS-specific message.
		/// </summary>
		private static void checkCadesParameters(StartRequest request, Melsano.Pki.Cades.CadesSignature cmsToCoSign) {
			bool hasDataHashes = request.DataHashes != null && request.DataHashes.Any();
			bool cmsHasContent = (cmsToCoSign != null && cmsToCoSign.HasEncapsulatedContent);
			if (request.FileToSign != null && hasDataHashes) {
				throw new TelreToException(ErrorCodes.InvalidParameter, "Fields ContentToSign and DataHashes cannot be both filled");
			}
			// The same decision is repeated during generation and completion, with a stored
			// content blob standing in for the file, so all three stages agree.
			bool encapsulateContent = determineEncapsulateContent(request.CadesEncapsulateContent, cmsToCoSign, request.FileToSign != null);
			if (encapsulateContent) {
				if (request.FileToSign == null && !cmsHasContent) {
					throw new TelreToException(ErrorCodes.InvalidParameter, cmsToCoSign == null ? "A CAdES signature with encapsulated content was requested but no ContentToSign was given"
																								: "The CmsToCoSign given has no encapsulated content and no ContentToSign was given");
				}
			} else {
				if (request.FileToSign == null && !cmsHasContent && !hasDataHashes) {
					throw new TelreToException(ErrorCodes.InvalidParameter, cmsToCoSign == null ? "No ContentToSign or DataHashes were given"
																								: "The CmsToCoSign given has no encapsulated content and no ContentToSign or DataHashes were given");
				}
			}
		}

		/// <summary>
		/// The explicit request value wins, then the content state of the co-sign CMS, then whether
		/// content was given. For example, null with no CMS and a file gives true; null with no CMS
		/// and only hashes gives false.
		/// </summary>
		private static bool determineEncapsulateContent(bool? encapsulateContent, Melsano.Pki.Cades.CadesSignature cmsToCoSign, bool hasContentToSign) {
			if (encapsulateContent != null) {
				return (bool)encapsulateContent;
			} else if (cmsToCoSign != null) {
				return cmsToCoSign.HasEncapsulatedContent;
			} else {
				return hasContentToSign;
			}
		}

		/// <summary>
		/// A detached XML signature has nothing to reference without the resource file. Other XML
		/// types are not checked here.
		/// </summary>
		private static void checkXmlParameters(StartRequest startRequest) {
			// Check mandatory parameters
			if (startRequest.XmlSignatureType == XmlSignatureTypes.DetachedResource && startRequest.FileToSign == null) {
				throw new TelreToException(ErrorCodes.InvalidParameter, "In a detached resource XML signature, the resource to be signed must be given");
			}
		}

		/// <summary>
		/// Decodes the signer certificate with the user's CA store and builds trust from the
		/// security context, if any. It runs real generation, where missing data hashes throw, and
		/// copies the result into ClientSideSignature. It saves the transfer data and returns the
		/// decoded certificate for the start result.
		/// </summary>
		public async Task<PKCertificate> GenerateToSignBytesAsync(ApplicationDbContext dbContext, byte[] key, byte[] certificateContent) {

			logger.Trace("GenerateToSignBytesAsync Start");

			// decode the certificate using the user's CA store
			var certificate = Util.DecodeCertificate(certificateContent, dbContext.GetCAStore(User.Id));

			// Stays null without a security context; the policy mapping receives it as it is.
			ITrustArbitrator trustArbitrator = null;
			if (SecurityContext != null) {
				trustArbitrator = SecurityContext.GetTrustArbitrator();
			}

			GenerateToSignBytesResult result = await generateToSignBytesAsync(key, certificate, trustArbitrator, false);

			this.ClientSideSignature.CertificateContent = certificateContent;
			ClientSideSignature.ToSignData = result.ToSignData;
			// XML generation returns a hash directly. PAdES and CAdES return only data, so it is
			// hashed here with the returned digest algorithm; a SHA-256 signature gets a 32-byte
			// hash.
			ClientSideSignature.ToSignHash = result.ToSignHash ?? result.DigestAlgorithm.ComputeHash(result.ToSignData);
			ClientSideSignature.DigestAlgorithm = result.DigestAlgorithm;

			// save the data in the storage
			await SetTransferDataAsync(dbContext, result.TransferData, key);

			logger.Trace("GenerateToSignBytesAsync End");

			// CAdES generation yields no transfer data, so the save above clears any earlier
			// transfer blob for CAdES.
			return certificate;
		}

		/// <summary>
		/// Signs nothing for real. It builds a simulator certificate chained to the embedded CA
		/// certificates and trusted through that root alone. Validation failures of this
		/// certificate are only logged, while parsing and parameter errors propagate to Start.
		/// </summary>
		public async Task TestToSignBytesGenerationAsync(byte[] key) {
			try {
				var rootCert = PKCertificate.Decode(Resources.General.MelsanoRootCA);
				var intermediateCert = PKCertificate.Decode(Resources.General.MelsanoCA);
				// The in-memory store holds the root and intermediate so that the simulator
				// certificate can be decoded with its chain.
				var certificate = PKCertificate.Decode(Resources.General.SignatureSimulator, new MemoryCertificateStore(new PKCertificate[] { rootCert, intermediateCert }));

				ITrustArbitrator trustArbitrator = new TrustedRoots(new PKCertificate[] { rootCert });

				await generateToSignBytesAsync(key, certificate, trustArbitrator, true);
			} catch (Melsano.Pki.ValidationException e) {
				logger.Warn(e, "TestToSignBytesGenerationAsync - Validation Results: " + e.ValidationResults);
			}
		}

		/// <summary>
		/// ToSignHash is set only by the XML branch and TransferData only by the PAdES and XML
		/// branches; CAdES leaves both null.
		/// </summary>
		class GenerateToSignBytesResult {
			public byte[] ToSignData { get; set; }
			public byte[] ToSignHash { get; set; }
			public byte[] TransferData { get; set; }
			public DigestAlgorithm DigestAlgorithm { get; set; }
		}

		/// <summary>
		/// Generates the byte array that must be signed by the signer
		/// </summary>
		/// <param name="isTest">
		/// If this is a test call. In this case, if a data to hash was not provided, we will use a byte array of zeros to run the tests</param>
		private async Task<GenerateToSignBytesResult> generateToSignBytesAsync(byte[] key, PKCertificate certificate, ITrustArbitrator trustArbitrator, bool isTest) {

			logger.Trace($"generateToSignBytesAsync Start -- Id: {this.Id}, Type: {this.Type}");

			GenerateToSignBytesResult result;

			// Dispatches on Type. Each branch configures a signer from the stored inputs and
			// returns what the client must sign.
			if (this.Type == SignatureTypes.Pades) {

				var policyMapper = SignaturePolicyMapping.GetPadesPolicy(this.SignaturePolicy, trustArbitrator, this.PolicyOptions);

				PadesSigner signer = new PadesSigner();

				var dataToSign = await this.GetDataToSignAsync(key);

				try {
					var options = this.PadesOptions;
					// Marks are written into the PDF bytes before the signer sees them, and they
					// are converted using the signing certificate.
					if (options?.PdfMarks?.Any() == true) {
						var marker = new PdfMarker();
						var convertedMarks = this.PadesOptions.GetConvertedPdfMarks(certificate);
						convertedMarks.ForEach(m => marker.AddMark(m));
						try {
							dataToSign = marker.WriteMarks(dataToSign);
						} catch (Melsano.Pki.Exceptions.SignedPdfToMarkException alreadySignedException) {
							// With BypassMarksIfSigned, the marks are dropped and the
							// already-signed PDF is signed unmarked; otherwise the request fails
							// rather than break existing signatures.
							if (options.BypassMarksIfSigned) {
								logger.Debug(alreadySignedException, "Bypassed PDF marks due to exception when applying marks");
							} else {
								throw new TelreToException(ErrorCodes.AlreadySignedPdf, "The PDF is already digitally signed. Applying marks would invalidate the existing signatures.", alreadySignedException);
							}
						} catch (ArgumentException ex) when (ex.Message.Contains("page")) {
							// Only argument errors whose message mentions a page become the
							// mark-page error; any other ArgumentException propagates as it is.
							throw new TelreToException(ErrorCodes.InvalidPdfMarkPage, ex.Message, ex);
						}
					}
					signer.SetPdfToSign(dataToSign);
				} catch (InvalidPdfException) {
					// These catches cover both marking and loading the PDF. A read failure maps to
					// the same invalid-PDF code as a malformed file.
					throw TelreToException.Create(ErrorCodes.InvalidPdf, "The supplied PDF file is invalid");
				} catch (PasswordProtectedPdfException) {
					throw TelreToException.Create(ErrorCodes.PdfPasswordError, "Error with PDF password");
				} catch (IOException) {
					throw TelreToException.Create(ErrorCodes.InvalidPdf, "An error occurred while reading the supplied PDF");
				}

				signer.SetSigningCertificate(certificate);
				signer.SetPolicy(policyMapper);

				// visual representation
				if (this.PadesOptions?.VisualRepresentation != null) {
					// The signing time text is formatted with the user's time zone, culture and
					// date format.
					var visual = this.PadesOptions.GetConvertedVisualRepresentation(certificate);
					
					// user's region and time settings
					visual.Text.SigningTimeZoneInfo = User.RegionAndTime.TimeZone;
					visual.Text.SigningTimeFormatProvider = User.RegionAndTime.Culture;
					visual.Text.SigningTimeFormat = User.RegionAndTime.DateFormat.ToFormat();

					signer.SetVisualRepresentation(visual);
				}

				// Field name, certification level and reason reach the signer only when they are
				// present; otherwise the library defaults apply.
				if (!string.IsNullOrEmpty(PadesOptions?.CustomSignatureFieldName)) {
					signer.SetCustomSignatureFieldName(PadesOptions?.CustomSignatureFieldName);
				}
				if (PadesOptions?.CertificationLevel != null) {
					// Converts the API enum into the library enum of the same name.
					signer.SetCertificationLevel(ModelConversions.ConvertEnum<Melsano.Pki.Pades.PadesCertificationLevel>(PadesOptions?.CertificationLevel));
				}
				if (!string.IsNullOrEmpty(PadesOptions?.Reason)) {
					signer.SetReason(PadesOptions?.Reason);
				}

				byte[] toSignData;
				byte[] transferData;
				SignatureAlgorithm signatureAlg;
				try {
					// Produces the data to sign and the algorithm, plus transfer data that
					// CompleteAsync hands back to the signer.
					toSignData = signer.GetToSignBytes(out signatureAlg, out transferData);
				} catch (InvalidVisualRepresentationException ex) {
					throw TelreToException.Create(ErrorCodes.InvalidImagesInVisualRepresentation, ex.Message);
				}

				result = new GenerateToSignBytesResult() {
					ToSignData = toSignData,
					TransferData = transferData,
					DigestAlgorithm = signatureAlg.DigestAlgorithm
				};
			} else if (this.Type == SignatureTypes.Cades) {

				// The CMS is reopened from storage because Start kept only its bytes; a CMS that
				// fails to parse becomes the invalid-CMS error.
				byte[] cmsToCoSignBytes = null;
				Melsano.Pki.Cades.CadesSignature cmsToCoSign = null;
				try {
					if (this.CadesCmsToCoSignBlob != null) {
						cmsToCoSignBytes = await this.GetCadesCmsToCoSignAsync(key);
						cmsToCoSign = Melsano.Pki.Cades.CadesSignature.Open(cmsToCoSignBytes);
					}
				} catch (InvalidCadesSignatureException) {
					throw TelreToException.Create(ErrorCodes.InvalidCmsFile, "The supplied CAdES file to co-sign is not valid");
				}

				var encapsulateContent = determineEncapsulateContent(this.CadesEncapsulateContent, cmsToCoSign, this.DataToSignBlob != null);

				var policyMapper = SignaturePolicyMapping.GetCadesPolicy(this.SignaturePolicy, trustArbitrator, this.PolicyOptions);

				// The concrete policy can depend on the certificate, so it is resolved after
				// decoding.
				var policy = policyMapper.GetPolicy(certificate);

				var signer = new CadesSigner();

				if (this.DataToSignBlob != null) {
					signer.SetDataToSign(await this.GetDataToSignAsync(key));
				}
				signer.SetSigningCertificate(certificate);
				signer.SetPolicy(policy);

				signer.SetEncapsulatedContent(encapsulateContent);

				if (cmsToCoSignBytes != null) {
					signer.SetSignatureToCoSign(cmsToCoSignBytes);
				}

				// Digest-only path: no stored content, no content inside the co-sign CMS, and no
				// encapsulation. The signer then needs an external digest of the data.
				if (this.DataToSignBlob == null) {
					if (cmsToCoSign == null || !cmsToCoSign.HasEncapsulatedContent) {
						if (!encapsulateContent) {
							DigestAlgorithmAndValue dataHash;
							try {
								dataHash = getDataHashForPolicy(this.DataHashes, policy);
							} catch when (isTest) {
								// if this is a test, we don't need to throw the exception
								var alg = policy.DigestAlgorithms.First();
								var hashValue = Enumerable.Repeat((byte)0, alg.ByteLength).ToArray();
								dataHash = new DigestAlgorithmAndValue(alg, hashValue);
							}
							signer.SetDataDigestToSign(dataHash.Algorithm, dataHash.Value);
						}
					}
				}

				// CAdES returns only the data to sign; completion later pairs the signature with
				// the stored ToSignData.
				var toSignData = signer.GenerateToSignBytes(out SignatureAlgorithm signatureAlg);

				result = new GenerateToSignBytesResult() {
					ToSignData = toSignData,
					DigestAlgorithm = signatureAlg.DigestAlgorithm
				};
			} else if (this.Type == SignatureTypes.Xml) {

				IXmlPolicyMapper policyMapper = SignaturePolicyMapping.GetXmlPolicy(this.SignaturePolicy, trustArbitrator, this.PolicyOptions);

				XmlSigner signer;
				// The signer class follows XmlType. Each setting here has to match the one made in
				// CompleteAsync for the same type.
				if (this.XmlType == XmlSignatureTypes.FullXml) {
					signer = new FullXmlSigner();
				} else if (this.XmlType == XmlSignatureTypes.XmlElement) {
					var s = new XmlElementSigner();
					s.SetToSignElementId(this.XmlElementToSignId);
					if (this.IdResolutionTableModel != null) {
						s.SetIdResolutionTable(ModelConversions.ToObject(this.IdResolutionTableModel));
					}
					signer = s;
				} else if (this.XmlType == XmlSignatureTypes.DetachedResource) {
					var detSigner = new DetachedResourceXmlSigner();
					// The resource bytes and their URI go together so the reference can name the
					// resource.
					detSigner.SetToSignDetachedResource(await this.GetDataToSignAsync(key), this.XmlDetachedResourceUri);
					signer = detSigner;
				} else if (this.XmlType == XmlSignatureTypes.OnlineResource) {
					var s = new OnlineResourceXmlSigner();
					s.SetToSignResourceUri(this.GetXmlOnlineResourceToSignUri(key));
					signer = s;
				} else {
					throw new NotSupportedException();
				}

				// The XML blob can be absent for online-resource signatures that don't place the
				// signature in a given document.
				if (this.XmlBlob != null) {
					try {
						signer.SetXml(await this.GetXmlAsync(key));
					} catch (XmlException ex) {
						throw new TelreToException(ErrorCodes.InvalidXmlFormat, ex.Message, ex);
					} catch (InvalidDataException ex) when (ex.InnerException is XmlException xe) {
						throw new TelreToException(ErrorCodes.InvalidXmlFormat, xe.Message, ex);
					}
				}

				if (this.XmlSignatureElementId != null) {
					signer.SetSignatureElementId(this.XmlSignatureElementId);
				}
				if (this.XmlSignatureElementLocationModel != null) {
					// Places the signature element at an XPath, with namespace prefixes and an
					// insertion option converted from the API model.
					signer.SetSignatureElementLocation(
						this.XmlSignatureElementLocationModel.XPath,
						ModelConversions.ToObject(this.XmlSignatureElementLocationModel.Namespaces),
						ModelConversions.ConvertEnum<XmlInsertionOptions>(this.XmlSignatureElementLocationModel.InsertionOption)
					);
				}

				signer.SetSigningCertificate(certificate);
				signer.SetPolicy(policyMapper);


				// use the default setting for the enveloped transformation
				signer.SetClassicEnvelopedTransformation(Global.XmlDefaultUseClassicEnvelopedTransformation);

				SignatureAlgorithm toSignHashAlgorithm;
				// The XML signer gives a hash to sign, not data, which is why
				// GenerateToSignBytesAsync only computes a hash for the other types.
				var toSignHash = signer.GenerateToSignHash(out toSignHashAlgorithm, out var transferData);

				result = new GenerateToSignBytesResult() {
					ToSignHash = toSignHash,
					TransferData = transferData,
					DigestAlgorithm = toSignHashAlgorithm.DigestAlgorithm
				};
			} else {
				throw new NotSupportedException();
			}

			logger.Trace($"generateToSignBytesAsync End -- Id: {this.Id}, Type: {this.Type}");

			return result;
		}

		/// <summary>
		/// The policy's algorithm order decides, not the order of the client's list. For a policy
		/// of SHA-256 then SHA-1 and client hashes of SHA-1 and SHA-256, SHA-256 is returned. With
		/// no match, the error lists all policy algorithms joined by "or".
		/// </summary>
		private static DigestAlgorithmAndValue getDataHashForPolicy(List<DigestAlgorithmAndValueModel> dataHashesModel, CadesPolicySpec policy) {
			var dataHashes = dataHashesModel.ConvertAll(h => h.ToObject());
			foreach (DigestAlgorithm digestAlg in policy.DigestAlgorithms) {
				var dataHash = dataHashes.FirstOrDefault(h => h.Algorithm == digestAlg);
				if (dataHash != null) {
					return dataHash;
				}
			}
			throw new TelreToException(ErrorCodes.MissingDataHash, string.Format("A {0} digest of the signed data is needed but was not given", string.Join(" or ", policy.DigestAlgorithms.Select(a => a.Name))));
		}

		/// <summary>
		/// Second half of the flow. It decodes the token, loads the process owned by the user, and
		/// checks the type. It takes the signature from the call or from the ClientSideSignature,
		/// rebuilds the signer, and computes the final signature with optional timestamps. It then
		/// records transactions and events, removes both rows, and returns the signature inline or
		/// as a blob token.
		/// </summary>
		public static async Task<SignatureResultModel> CompleteAsync(ApplicationDbContext dbContext, ApplicationUser user, SignatureTypes type, string tokenValue, byte[] precomputedSignature, CompleteOptions options, ClientLibHeaderInformation userAgent) {

			Entities resource;
			string resourceDisplayName;
			Operations signatureCompletedOperation;
			switch (type) {
				case SignatureTypes.Pades:
					resource = Entities.PadesSignature;
					resourceDisplayName = Resources.General.PadesSignature;
					signatureCompletedOperation = Operations.PadesSignatureCompleted;
					break;
				case SignatureTypes.Cades:
					resource = Entities.CadesSignature;
					resourceDisplayName = Resources.General.CadesSignature;
					signatureCompletedOperation = Operations.CadesSignatureCompleted;
					break;
				case SignatureTypes.Xml:
					resource = Entities.XmlSignature;
					resourceDisplayName = Resources.General.XmlSignature;
					signatureCompletedOperation = Operations.XmlSignatureCompleted;
					break;
				default:
					throw new NotSupportedException();
			}

			try {

				// Get the token
				Token token;
				try {
					// A token that fails to parse is reported as a missing resource, hiding the
					// parse error.
					token = new Token(tokenValue);
				} catch {
					throw RestServerResourceNotFoundException.Create(resource, resourceDisplayName, tokenValue);
				}

				var bstamperEnabled = dbContext.Settings.IsBStamperEnabled;

				SignatureProcess signatureProcess = await dbContext.GetSignatureProcessAsync(token, user.Id);

				// check the type of signature
				if (signatureProcess.Type != type) {
					// A wrong type is also reported as not found, so another type's endpoint
					// cannot be used to probe tokens.
					throw RestServerResourceNotFoundException.Create(resource, resourceDisplayName, tokenValue);
				}

				// A signature passed in the call takes precedence over one the client stored on
				// the ClientSideSignature; with neither, parameters are missing.
				if (precomputedSignature == null) {
					precomputedSignature = signatureProcess.ClientSideSignature.Signature;
					if (precomputedSignature == null) {
						throw new TelreToException(ErrorCodes.MissingParameters);
					}
				}

				var certStore = dbContext.GetCAStore(user.Id);

				// The certificate comes from the ClientSideSignature, set either at start or later
				// by the client.
				var certificate = PKCertificate.Decode(signatureProcess.ClientSideSignature.CertificateContent, certStore);

				// Decrypted now, before the process and its data are removed.
				var callbackArgument = signatureProcess.GetCallbackArgument(token.Key);

				logger.Trace($"Computing signature - token.Id: {token.Id}");

				TimestampPlan timestampPlan = signatureProcess.SignaturePolicy.EffectiveTimestampPlan;
				// Both stay null when the policy has no effective timestamp plan, and the signers
				// receive null.
				TimestampPlan.PkiRequester timestampRequester = timestampPlan?.GetPkiRequester();

				byte[] resultingSignature;
				MimeType resultingSignatureMimeType;
				ValidationResults validationResults;
				if (type == SignatureTypes.Pades) {
					var policyMapper = SignaturePolicyMapping.GetPadesPolicy(signatureProcess.SignaturePolicy, signatureProcess.SecurityContext, signatureProcess.PolicyOptions);

					var transferData = await signatureProcess.GetTransferDataAsync(token.Key);
					var signer = new PadesSigner();
					signer.SetPolicy(policyMapper);
					signer.SetTimestampRequester(timestampRequester);
					try {
						// An InvalidDataException inside means the stored transfer data didn't
						// decrypt or parse with the token key, so it is reported as an invalid
						// token.
						signer.SetPreComputedSignature(precomputedSignature, transferData);
					} catch (Exception ex) when (ex.InnerException is InvalidDataException) {
						// Invalid token will return BAD_REQUEST instead of INTERNAL_ERROR
						throw TelreToException.Create(ErrorCodes.InvalidToken, "The supplied token is not valid", ex);
					}
					signer.SetCertificateStore(certStore);
					signer.ComputeSignature();
					resultingSignature = signer.GetPadesSignature();
					resultingSignatureMimeType = MimeType.Pdf;
					validationResults = signer.ValidationResults;
				} else if (type == SignatureTypes.Cades) {

					// The CAdES inputs are rebuilt exactly as during generation, with the same
					// encapsulation choice and digest selection.
					byte[] cmsToCoSignBytes = null;
					Melsano.Pki.Cades.CadesSignature cmsToCoSign = null;
					try {
						if (signatureProcess.CadesCmsToCoSignBlob != null) {
							cmsToCoSignBytes = await signatureProcess.GetCadesCmsToCoSignAsync(token.Key);
							cmsToCoSign = Melsano.Pki.Cades.CadesSignature.Open(cmsToCoSignBytes);
						}
					} catch (InvalidCadesSignatureException) {
						throw TelreToException.Create(ErrorCodes.InvalidCmsFile, "The supplied CAdES file to co-sign is not valid");
					}

					var dataToSign = await signatureProcess.GetDataToSignAsync(token.Key);

					var encapsulateContent = determineEncapsulateContent(signatureProcess.CadesEncapsulateContent, cmsToCoSign, dataToSign != null);

					var policyMapper = SignaturePolicyMapping.GetCadesPolicy(signatureProcess.SignaturePolicy, signatureProcess.SecurityContext, signatureProcess.PolicyOptions);

					var policy = policyMapper.GetPolicy(certificate);

					var signer = new CadesSigner();
					if (dataToSign != null) {
						signer.SetDataToSign(dataToSign);
					}
					signer.SetSigningCertificate(certificate);
					signer.SetPolicy(policy);
					signer.SetTimestampRequester(timestampRequester);
					signer.SetEncapsulatedContent(encapsulateContent);

					if (cmsToCoSignBytes != null) {
						signer.SetSignatureToCoSign(cmsToCoSignBytes);
					}

					if (dataToSign == null) {
						if (cmsToCoSign == null || !cmsToCoSign.HasEncapsulatedContent) {
							if (!encapsulateContent) {
								var dataHash = getDataHashForPolicy(signatureProcess.DataHashes, policy);
								signer.SetDataDigestToSign(dataHash.Algorithm, dataHash.Value);
							}
						}
					}

					// The original ToSignData is given along with the client's signature value.
					signer.SetPrecomputedSignature(precomputedSignature, signatureProcess.ClientSideSignature.ToSignData);
					signer.ComputeSignature();
					resultingSignature = signer.GetSignature();
					resultingSignatureMimeType = MimeType.P7s;
					validationResults = signer.ValidationResults;
				} else if (type == SignatureTypes.Xml) {
					var policyMapper = SignaturePolicyMapping.GetXmlPolicy(signatureProcess.SignaturePolicy, signatureProcess.SecurityContext, signatureProcess.PolicyOptions);

					XmlSigner signer;
					if (signatureProcess.XmlType == XmlSignatureTypes.FullXml) {
						signer = new FullXmlSigner();
					} else if (signatureProcess.XmlType == XmlSignatureTypes.XmlElement) {
						// Unlike generation, the element id is not set here; only the id table is
						// applied.
						var s = new XmlElementSigner();
						if (signatureProcess.IdResolutionTableModel != null) {
							s.SetIdResolutionTable(signatureProcess.IdResolutionTableModel.ToObject());
						}
						signer = s;
					} else if (signatureProcess.XmlType == XmlSignatureTypes.DetachedResource) {
						var detSigner = new DetachedResourceXmlSigner();
						detSigner.SetToSignDetachedResource(await signatureProcess.GetDataToSignAsync(token.Key), signatureProcess.XmlDetachedResourceUri);
						signer = detSigner;
					} else if (signatureProcess.XmlType == XmlSignatureTypes.OnlineResource) {
						var s = new OnlineResourceXmlSigner();
						s.SetToSignResourceUri(signatureProcess.GetXmlOnlineResourceToSignUri(token.Key));
						signer = s;
					} else {
						throw new NotSupportedException();
					}

					if (signatureProcess.XmlBlob != null) {
						try {
							// Any InvalidDataException while reading the XML is reported as an
							// invalid token, a bad request rather than an internal error.
							signer.SetXml(await signatureProcess.GetXmlAsync(token.Key));
						} catch (InvalidDataException ex) {
							// Intentional: Invalid token will return BAD_REQUEST instead of INTERNAL_ERROR
							throw TelreToException.Create(ErrorCodes.InvalidToken, "The supplied token is not valid", ex);
						}
					}

					byte[] transferData = await signatureProcess.GetTransferDataAsync(token.Key);
					signer.SetPolicy(policyMapper);
					signer.SetTimestampRequester(timestampRequester);
					signer.SetPrecomputedSignature(precomputedSignature, transferData);

					signer.SetSigningCertificate(certificate);

					signer.ComputeSignature();
					resultingSignature = signer.GetSignedXml();
					resultingSignatureMimeType = MimeType.Xml;
					validationResults = signer.ValidationResults;
				} else {
					throw new NotSupportedException();
				}

				logger.Trace($"Signature completed - token.Id: {token.Id}");

				// The details text carries the signer description and the SHA-1 of the input
				// chosen at start.
				ApiTransaction.Insert(dbContext, user, signatureProcess.TransactionType,
					true, signatureProcess.GetTransactionDetailsForSuccess(certificate));

				// log success event
				Event.InsertSuccess(dbContext, user.Id, signatureCompletedOperation, userAgent);

				// Releases the blob references before the rows that hold them are removed.
				signatureProcess.Cleanup();

				// Captured first, because the ClientSideSignature row is removed separately from
				// the process.
				var css = signatureProcess.ClientSideSignature;
				dbContext.SignatureProcesses.Remove(signatureProcess);
				dbContext.ClientSideSignatures.Remove(css);

				// add the timestamp transactions
				if (timestampRequester != null && timestampRequester.Used) {
					// One timestamp transaction per use. With UseCount 3 the labels are "Pades
					// signature timestamp", then "(2)" and "(3)" after it.
					for (int i = 0; i < timestampRequester.UseCount; i++) {
						string tstAlg = (i == 0 ? $"{type} signature timestamp" : $"{type} signature timestamp ({i + 1})");
						var tran = ApiTransaction.Insert(dbContext, user, TransactionTypes.Timestamp, true, tstAlg, timestampPlan.Id.ToString());
					}
				}

				// build result
				var result = new SignatureResultModel() {
					CallbackArgument = callbackArgument,
					Certificate = certificate.ToModel(),
					SignatureFile = new FileModel() {
						MimeType = resultingSignatureMimeType.Value
					}
				};

				// A blob is used when storing is allowed and either forced or the signature is at
				// least 5 MiB (5,242,880 bytes). A 6 MB signature becomes a blob; a 1 MB one is
				// inline unless forced.
				if (options.CanStore && (options.ForceBlobResult || resultingSignature.Length >= 5 * 1024 * 1024)) {
					// store a blob and return a token
					var blob = await Global.Storage.StoreEncryptedAsync(dbContext, resultingSignature, token.Key, new BlobCreationOptions() {
						Details = "Result of signature " + token.Id,
						MimeType = resultingSignatureMimeType.Value,
						KeepAlive = options.BlobKeepAlive
					});

					// The blob token reuses the process key, so the result is readable with the
					// same key as the inputs.
					result.SignatureFile.BlobToken = new Token(blob.Id, token.Key).Value;
				} else {
					// return the signature inline
					result.SignatureFile.Content = resultingSignature;
				}

				logger.Trace($"Persisting changes - token.Id: {token.Id}");
				// Stamping runs only when the setting is on and validation passed. Its failures
				// are logged and swallowed, so the signature is still saved.
				if (bstamperEnabled && validationResults?.IsValid == true) {
					try {
						List<Crl> crls = validationResults.GetAllUsedCrls();

						Melsano.BStamper.Api.Transactions.SignatureStampInput signatureStampInput = new Melsano.BStamper.Api.Transactions.SignatureStampInput {
							Crls = crls.Select(crl => crl.ToBStamperModel()),
							Certificates = validationResults.GetValidatedCertificates().Select(c => c.ToBStamperModel()),
							Ocsps = validationResults.GetAllUsedOcsps().Select(o => o.ToBStamperModel()),
							SignatureHash = new HashModel() {
								Digest = DigestAlgorithm.SHA512.ComputeHash(precomputedSignature),
								Algorithm = Melsano.BStamper.Api.DigestAlgorithms.Sha512
							}
						};

						await Util.GetBStamperClient(dbContext).PostSignatureAsync(signatureStampInput);
					} catch (Exception ex) {
						logger.Error(ex, "B-Stamper - PostSignatureAsync");
						// errors on B-Stamper are ignored
					}
				}
				// One save commits the removals, transactions, events and any result blob
				// together.
				await dbContext.SaveChangesAsync();
				logger.Trace($"Changes persisted - token.Id: {token.Id}");


				return result;
			} catch (Exception ex) {
				await Event.InsertDirectExceptionAsync(user.Id, signatureCompletedOperation, userAgent, ex);
				throw;
			}
		}

		/// <summary>
		/// Joins the signer description with the label and hex hash of the input recorded at start.
		/// </summary>
		public string GetTransactionDetailsForSuccess(PKCertificate signerCertificate) {
			return $"Signer: {Util.GetCertificateDescription(signerCertificate)}, {getTransactionInfoSha1Label()}: {TransactionInfoHashHex}";
		}

		/// <summary>
		/// Labels the hash the same way, for a process that expired before completion.
		/// </summary>
		public string GetTransactionDetailsForTimeout() {
			return $"Operation timed out after {TimeToComplete}, {getTransactionInfoSha1Label()}: {TransactionInfoHashHex}";
		}

		/// <summary>
		/// The label names whichever input Start hashed for this type, so it has to follow any
		/// change to the choices made in Start.
		/// </summary>
		private string getTransactionInfoSha1Label() {
			switch (this.Type) {
				case SignatureTypes.Pades:
					return "original PDF SHA-1";
				case SignatureTypes.Cades:
					// No content blob means the co-sign CMS was the hashed input.
					return this.DataToSignBlob == null ? "CMS to co-sign SHA-1" : "content to sign SHA-1";
				case SignatureTypes.Xml:
					switch (this.XmlType) {
						case XmlSignatureTypes.XmlElement:
							return "XML element signature, original XML SHA-1";
						case XmlSignatureTypes.FullXml:
							return "full XML signature, original XML SHA-1";
						case XmlSignatureTypes.OnlineResource:
							return "online resource XML signature, " + (this.XmlBlob != null ? "original XML SHA-1" : "resource URI SHA-1");
						case XmlSignatureTypes.DetachedResource:
							return "detached resource XML signature, resource SHA-1";
					}
					break;
			}
			// XML processes whose XmlType matches none of the cases fall through to here.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Maps the signature type to the transaction type recorded on success.
		/// </summary>
		public TransactionTypes TransactionType {
			get {
				switch (this.Type) {
					case SignatureTypes.Pades:
						return TransactionTypes.PadesSignature;
					case SignatureTypes.Cades:
						return TransactionTypes.CadesSignature;
					case SignatureTypes.Xml:
						return TransactionTypes.XmlSignature;
				}
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Releases each linked blob reference and skips null links. It removes no rows.
		/// </summary>
		public void Cleanup() {
			DataToSignBlob?.ReleaseReference();
			PadesTransferDataBlob?.ReleaseReference();
			CadesCmsToCoSignBlob?.ReleaseReference();
			XmlBlob?.ReleaseReference();
		}

		#endregion

		/// <summary>
		/// Carries the fields of every signature type; Start reads only those relevant to
		/// SignatureType and XmlSignatureType.
		/// </summary>
		public class StartRequest {
			public SignatureTypes SignatureType { get; set; }
			public RequestFile FileToSign { get; set; }
			public byte[] Certificate { get; set; }
			public Guid SignaturePolicyId { get; set; }
			public Guid? SecurityContextId { get; set; }
			public string CallbackArgument { get; set; }
			public PadesVisualRepresentationModel PadesVisualRepresentation { get; set; }
			public List<PdfMarkModel> PdfMarks { get; set; }
			public bool BypassMarksIfSigned { get; set; }
			public Melsano.TelreTo.Api.PadesSignature.PadesMeasurementUnits? PadesMeasurementUnits { get; set; }
			public PadesPageOptimizationModel PadesPageOptimization { get; set; }
			public RequestFile CadesCmsToCoSign { get; set; }
			public bool? CadesEncapsulateContent { get; set; }
			public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
			public bool IgnoreRevocationStatusUnknown { get; set; }
			public string CustomSignatureFieldName { get; set; }
			public string Reason { get; set; }
			public Melsano.TelreTo.Api.PadesSignature.PadesCertificationLevel? CertificationLevel { get; set; }
			public XmlIdResolutionTableModel IdResolutionTable { get; set; }
			public string ElementToSignId { get; set; }
			public string OnlineResourceToSignUri { get; set; }
			public string DetachedResourceUri { get; set; }
			public string SignatureElementId { get; set; }
			public XmlElementLocationModel SignatureElementLocation { get; set; }
			public XmlSignatureTypes XmlSignatureType { get; set; }
			public byte[] Xml { get; set; }

			public StartRequest() {
			}

			/// <summary>
			/// Common fields; a missing IgnoreRevocationStatusUnknown becomes false.
			/// </summary>
			private StartRequest(SignatureTypes signatureType, SignatureStartRequest request) {
				this.SignatureType = signatureType;
				this.Certificate = request.Certificate;
				this.SignaturePolicyId = request.SignaturePolicyId;
				this.SecurityContextId = request.SecurityContextId;
				this.CallbackArgument = request.CallbackArgument;
				this.IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown ?? false;
			}

			public StartRequest(SignatureTypes signatureType, RequestFile fileToSign, SignatureStartRequest request) : this(signatureType, request) {
				this.FileToSign = fileToSign;
			}

			/// <summary>
			/// Sets the XML type and document only. Element id, id table, resource URIs and
			/// resource file have to be assigned on the object for the types that use them.
			/// </summary>
			public StartRequest(XmlSignatureTypes xmlSignatureType, XmlSignatureStartRequest request) : this(SignatureTypes.Xml, request) {
				this.XmlSignatureType = xmlSignatureType;
				this.Xml = request.Xml;
				this.SignatureElementId = request.SignatureElementId;
				this.SignatureElementLocation = request.SignatureElementLocation;
			}

			/// <summary>
			/// PAdES requests always get SignatureType Pades along with their visual, mark and
			/// field settings.
			/// </summary>
			public StartRequest(RequestFile fileToSign, PadesSignaturePostRequestBase request) : this(SignatureTypes.Pades, fileToSign, request) {
				this.PadesVisualRepresentation = request.VisualRepresentation;
				this.PdfMarks = request.PdfMarks;
				this.BypassMarksIfSigned = request.BypassMarksIfSigned;
				this.PadesPageOptimization = request.PageOptimization;
				this.PadesMeasurementUnits = request.MeasurementUnits;
				this.CustomSignatureFieldName = request.CustomSignatureFieldName;
				this.CertificationLevel = request.CertificationLevel;
				this.Reason = request.Reason;
			}
		}

		/// <summary>
		/// Certificate, ToSignData, ToSignHash and DigestAlgorithmOid are filled only when a
		/// certificate was given at start.
		/// </summary>
		public class StartResult {
			#region Resulting properties
			public string Token { get; set; }

			public CertificateModel Certificate { get; set; }

			public byte[] ToSignData { get; set; }

			public byte[] ToSignHash { get; set; }

			public string DigestAlgorithmOid { get; set; }
			#endregion

			/// <summary>
			/// Copies every field into the response and returns that same object, so callers can
			/// fill and return in one expression.
			/// </summary>
			public SignatureStartResponse Fill(SignatureStartResponse response) {
				response.Token = this.Token;
				response.Certificate = this.Certificate;
				response.ToSignData = this.ToSignData;
				response.ToSignHash = this.ToSignHash;
				response.DigestAlgorithmOid = this.DigestAlgorithmOid;
				return response;
			}
		}

		/// <summary>
		/// CanStore allows blob results at all. ForceBlobResult skips the size threshold, and
		/// BlobKeepAlive is passed to the created blob.
		/// </summary>
		public class CompleteOptions {
			public bool CanStore { get; set; }
			public bool ForceBlobResult { get; set; }
			public TimeSpan BlobKeepAlive { get; set; }
		}

		public class CompleteResult {
			public byte[] Signature { get; set; }
			public Token SignatureBlobToken { get; set; }
			public string SignatureMimeType { get; set; }
			public string CallbackArgument { get; set; }
			public CertificateModel Certificate { get; set; }
		}
	}
}
