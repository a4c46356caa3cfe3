/*
 * Creates PKI Brazil certificate orders for end users identified by CPF, and issues software RSA
 * certificates with their private keys for an order. CreateUserOrderAsync finds or creates the
 * user's account through GrantIdUserService and syncs its name, phone and CPF claim. It then
 * mirrors the user in the local repository, creates the order through CreateOrderAsync and emails
 * the user, adding a set-password link when the account has no password.
 * IssueSoftwareCertificateAsync makes a fresh key pair, builds a CSR whose subject is the order
 * id, passes it to IssueCertificateAsync and returns the certificate and key in several encodings.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Client;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UserModel = Melsano.Amplia.Api.Users.UserModel;

namespace Melsano.Amplia.Site.Business {
	public partial class BusinessService : EngineBusinessService<
		EntitiesRepository, // TEntitiesRepository
		AppDbContext, // TAppDbContext
		RoleAuthorizationService, // TRoleAuthorizationService
		SubscriptionMapper, // TSubscriptionMapper
		SubscriptionCache, // TSubscriptionCache
		MailFormatter, // TMailFormatter
		ModelConverter, // TModelConverter
		ParentIntegrationHelper, // TParentIntegrationHelper
		Subscription, // TSubscription
		Agent, // TAgent
		User, // TUser
		Application, // TApplication
		SubscriptionAccess, // TSubscriptionAccess
		ApplicationKey, // TApplicationKey
		SubscriptionData, // TSubscriptionData
		SubscriptionModel, // TSubscriptionModel
		UserData, // TUserData
		UserModel, // TUserModel
		AuthorizationData, // TAuthorizationData
		RootAuthorizationData, // TRootAuthorizationData
		SubscriptionAccessModel, // TAuthorizationModel
		SubscriptionAccessDetailedModel, // TAuthorizationDetailedModel
		EventTypes, // TEventType
		EntityTypes, // TEntityType
		ErrorCodes, // TErrorCode
		Roles, // TRole
		RootRoles, // TRootRole
		Permissions, // TPermission,
		BlobStorageFolders>
	{
		#region Orders

		/// <summary>
		/// Requires a normal subscription on the request. The order is bound to that subscription's
		/// id, and a requested template from any other subscription is rejected with AccessDenied.
		/// </summary>
		public async Task<Order> CreateUserOrderAsync(CreateUserOrderRequest request) {
			EnsureNormalSubscriptionSpecified();

			var oidcConfig = OidcConfig.Value;
			var ampliaConfig = this.ampliaConfig.Value;

			// The CPF is stored as its own claim, so a configuration with no CPF claim, or one
			// where the username is the CPF, is rejected before any remote call is made.
			if (string.IsNullOrEmpty(oidcConfig.CpfClaim) || oidcConfig.IsUsernameCpf()) {
				throw new NotSupportedException("User orders require a CPF claim that is not the username");
			}

			EnsureNormalSubscriptionSpecified();

			var subscriptionId = RequestSubscription!.Value.NormalSubscriptionId;

			if (request.TemplateId != null) {
				var template = await GetTemplateAsync(request.TemplateId.Value);
				if (template.SubscriptionId != subscriptionId) {
					throw new ApiException(
						ErrorCodes.AccessDenied,
						$"The request template ({template.Id}) is not from subscription {subscriptionId}");
				}
			}

			string? userId;

			// An explicit subject wins. Otherwise the user is looked up by email, taking the first
			// of at most 10 results, and no match leaves userId null so that a new account is
			// created below.
			if (!string.IsNullOrEmpty(request.Subject)) {
				userId = request.Subject;
			} else {
				var grantIdUser = (await GrantIdUserService.GetUsersAsync(
					10,
					null,
					"email",
					request.EmailAddress,
					null
				)).FirstOrDefault();

				userId = grantIdUser?.Id;
			}

			string emailAddress;
			bool hasPassword;

			if (string.IsNullOrEmpty(userId)) {
				// New accounts use the email as username, carry the CPF claim and turn off the
				// provider's own set-password email. hasPassword stays false, so this method
				// generates and sends its own link.
				var userRequest = new ApplicationCreateUserRequest() {
					Username = request.EmailAddress,
					Email = request.EmailAddress,
					Phone = request.PhoneNumber,
					Name = request.Name,
					Claims = new() {
						new ClaimModel() { Name = oidcConfig.CpfClaim, Value = request.Cpf }
					},
					SendSetPasswordEmail = false,
				};

				try {
					var u = await GrantIdUserService.CreateUserAsync(userRequest);
					userId = u.Id;
					emailAddress = request.EmailAddress!;
					hasPassword = false;
				} catch (GrantIdApiException e) when (e.Code == Grant.Id.Api.ErrorCode.BadEmail) {
					throw new ApiException(ErrorCodes.BadEmail, stringLocalizer[ErrorCodes.BadEmail.ToString()].Value);
				} catch (GrantIdApiException e) when (e.Code == Grant.Id.Api.ErrorCode.BadUsername) {
					throw new ApiException(ErrorCodes.BadUsername, stringLocalizer[ErrorCodes.BadUsername.ToString()].Value);
				}
			} else {
				// For an existing account, the email and the password status come from the
				// provider record, not from the request.
				var user = await GrantIdUserService.GetUserAsync(userId)
					?? throw new ApiException(ErrorCodes.SubjectNotFound, $"No user was found with subject {userId}");
				emailAddress = user.Email;
				hasPassword = user.HasPassword;

				ApplicationCreateUserRequest updateRequest = new() {
					Username = user.Username,
					Email = user.Email,
					Claims = user.Claims.Where(c => c.Name != oidcConfig.CpfClaim).Select(c => new ClaimModel { Name = c.Name, Value = c.Value }).ToList()
				};
				updateRequest.Name = request.Name;
				updateRequest.Phone = request.PhoneNumber;
				updateRequest.Claims.Add(new ClaimModel() { Name = oidcConfig.CpfClaim, Value = request.Cpf });

				try {
					await GrantIdUserService.UpdateUserAsync(userId, updateRequest);
				} catch (GrantIdApiException e) when (e.Code == Grant.Id.Api.ErrorCode.BadEmail) {
					throw new ApiException(ErrorCodes.BadEmail, stringLocalizer[ErrorCodes.BadEmail.ToString()].Value);
				}
			}

			string? generatedPasswordUrl = null;

			// Only accounts without a password get a link, which points at CloudCertManagementUrl
			// and expires after SetPasswordExpirationMinutes.
			if (!hasPassword) {
				var response = await GrantIdUserService.GenerateSetPasswordUrlAsync(
					userId,
					ampliaConfig.CloudCertManagementUrl,
					ampliaConfig.SetPasswordExpirationMinutes
				);

				generatedPasswordUrl = response.Url;
			}

			// The local User is keyed by the provider subject. A missing one is created with a
			// generated id and added to the repository, and in both cases its profile fields are
			// then overwritten from the request.
			var user2 = await EntitiesRepository.GetUserBySubjectAsync(userId);

			if (user2 == null) {
				user2 = new User {
					Id = combProvider.Create(),
					Subject = userId
				};
				EntitiesRepository.AddEntity(user2);
			}

			user2.EmailAddress = emailAddress;
			user2.Name = request.Name;
			user2.Cpf = request.Cpf;
			user2.Phone = request.PhoneNumber;
			user2.DateOfBirth = request.DateOfBirth;

			// The certificate parameters are taken directly from the request, including its email
			// address, while user2's email came from the provider account when the subject already
			// existed.
			var orderRequest = new CreateOrderRequest2<PkiBrazilCertificateParameters>() {
				Kind = CertificateKinds.PkiBrazil,
				Parameters = new PkiBrazilCertificateParameters() {
					Name = request.Name,
					EmailAddress = request.EmailAddress,
					Cpf = request.Cpf,
					BirthDate = request.DateOfBirth,
					PhoneNumber = request.PhoneNumber,
				},
				TemplateId = request.TemplateId,
				CAId = request.CAId,
				ValidityEnd = request.ValidityEnd,
			};

			var order = await CreateOrderAsync(orderRequest, orderRequest.Parameters, user2);

			// Users who already have a password get the issue email; the others get the combined
			// set-password-and-issue email containing the generated link.
			var body = hasPassword
				? MailFormatter.FormatUserCertificateIssue(order)
				: MailFormatter.FormatSetPasswordAndIssueCertificate(order, generatedPasswordUrl);
			await MailSender.SendAsync(order.EmailAddress!, "Finalize a emissão do seu certificado digital", body, true);

			return order;
		}

		/// <summary>
		/// Issues a software certificate and private key.
		/// </summary>
		/// <param name="order">The order containing the user information.</param>
		/// <param name="password">The password to encrypt the PKCS#12 that will contain the private key and certificate, or null for no encryption.</param>
		/// <param name="keySize">The key size in bits, or null to use the template default.</param>
		/// <param name="fillModelContent">If true, fills the certificate content in the model.</param>
		public async Task<IssueSoftwareCertificateResponse> IssueSoftwareCertificateAsync(Order order, string? password = null, int? keySize = null, bool fillModelContent = false) {
			// The key size is chosen in this order: the argument, then the template default, then
			// Constants.SuggestedDefaultKeySize. For example, a null keySize with a template
			// default of 3072 gives a 3072-bit key. The key is disposed when the method ends.
			using var key = RSA.Create(keySize ?? order.GetPKTemplate()?.DefaultKeySize ?? Constants.SuggestedDefaultKeySize);

			var publicKey = Melsano.Pki.PublicKey.GetInstance(key);

			// The CSR subject holds only the order id as a serial number. The digest algorithm is
			// chosen for this public key by CryptoUtil, and the padding is PKCS#1 v1.5.
			var req = new CertificateRequest(
				$"SERIALNUMBER={order.Id}",
				key,
				CryptoUtil.GetRecommendedDigestAlgorithm(publicKey).HashAlgorithmName,
				RSASignaturePadding.Pkcs1
			);

			var csrDer = req.CreateSigningRequest();

			// The DER CSR is sent Base64-encoded, and the key media is recorded as software.
			var (entity, cert) = await IssueCertificateAsync(order, Convert.ToBase64String(csrDer), KeyMedia.Software);

			var model = await GetModelAsync(entity, fillContent: fillModelContent);

			var builder = new Pkcs12Generator();
			// The PKCS#12 pairs the new private key with the issued certificate under the order
			// alias. A null password is passed to Generate as an empty string.
			builder.AddKeyEntry(order.Alias, key, PKCertificate.Decode(cert.EncodedValue), null);

			var pkcs12Der = builder.Generate(password ?? string.Empty);

			// string.IsNullOrEmpty treats an empty password as no password. With a password,
			// PKCS#8 is encrypted using CryptoUtil.DefaultPbeParameters and its PEM label becomes
			// ENCRYPTED PRIVATE KEY.
			var pkcs8PrivateKeyDer = string.IsNullOrEmpty(password)
				? key.ExportPkcs8PrivateKey()
				: key.ExportEncryptedPkcs8PrivateKey(password, CryptoUtil.DefaultPbeParameters);

			// The PKCS#1 form has no encryption, so it is returned only when there is no password.
			// Otherwise both PKCS#1 fields in the response are null.
			byte[]? pkcs1PrivateKeyDer = string.IsNullOrEmpty(password)
				? key.ExportRSAPrivateKey()
				: null;

			// Each artifact is returned in both DER and PEM form where one exists, alongside the
			// stored certificate model, whose content is filled only when fillModelContent is
			// true.
			return new IssueSoftwareCertificateResponse() {
				Model = model,
				Pkcs12Der = pkcs12Der,
				CertificateDer = cert.EncodedValue,
				CertificatePem = CryptoUtil.EncodePem("CERTIFICATE", cert.EncodedValue),
				PublicKeyDer = publicKey.GetEncodedValue(),
				PublicKeyPem = publicKey.GetPemEncoded(),
				PrivateKeyPkcs8Der = pkcs8PrivateKeyDer,
				PrivateKeyPkcs8Pem = CryptoUtil.EncodePem(string.IsNullOrEmpty(password) ? "PRIVATE KEY" : "ENCRYPTED PRIVATE KEY", pkcs8PrivateKeyDer),
				PrivateKeyPkcs1Der = pkcs1PrivateKeyDer,
				PrivateKeyPkcs1Pem = pkcs1PrivateKeyDer != null ? CryptoUtil.EncodePem("RSA PRIVATE KEY", pkcs1PrivateKeyDer) : null,
			};
		}
		#endregion
	}
}
