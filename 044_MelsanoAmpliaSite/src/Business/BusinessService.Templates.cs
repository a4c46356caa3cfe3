/*
 * Manages certificate templates, merges identity-provider users with local users, and reads
 * webhook notifications, all through EntitiesRepository. Listing queries are narrowed to the
 * request's normal subscription when RequestSubscription is set; otherwise they cover every
 * subscription. Creating, updating and deleting a template each call addEvent before the single
 * SaveChangesAsync that persists the entity. Template names must be unique among non-deleted
 * templates of one subscription. Deletion only sets a flag, so deleted templates stay in the store
 * but drop out of listings and name checks.
 */
#pragma warning disable CS1591 // public members missing XML comments
using Grant.Id.Api;
using Grant.Id.Api.Applications;
using Grant.Id.Api.Users;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Api.Webhooks;
using Melsano.Amplia.Site.CertificateFormatting;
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
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509.Store;
using QRCoder;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Business
{
    public partial class BusinessService :
        EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper,
            SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper, Subscription, Agent, User,
            Application, SubscriptionAccess, ApplicationKey, SubscriptionData, SubscriptionModel, UserData, UserModel,
            AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
            EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions, BlobStorageFolders>
    {
        public async Task<PKTemplate> GetPKTemplateAsync(Guid id)
        {
            // Loads the template with the shared lookup and narrows it to the public-key subtype;
            // any other template kind is rejected as an invalid request rather than reported as
            // not found.
            var template = await GetTemplateAsync(id);
            if (template is PKTemplate pkTemplate)
            {
                return pkTemplate;
            }
            else
            {
                throw new ApiException(ErrorCodes.InvalidRequest, $"The template {id} is not a PKTemplate");
            }
        }

        public async Task<List<TemplateSummary>> GetTemplatesAsync()
        {
            // Soft-deleted templates are excluded here, the same way the name checks exclude them.
            var query = EntitiesRepository.Templates.Where(t => !t.IsDeleted);
            // Without a request subscription the query is left unfiltered and returns non-deleted
            // templates from every subscription.
            if (RequestSubscription != null)
            {
                EnsureNormalSubscriptionSpecified();
                query = query.Where(i => i.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
            }
            var templates = await query.ToListAsync();
            return templates.ConvertAll(t => ModelConverter.ToSummary(t));
        }

        public async Task<Template> CreateTemplateAsync(CreateTemplateRequest request)
        {
            EnsureNormalSubscriptionSpecified();
            // Throws TemplateNameAlreadyExists when a non-deleted template in the request's normal
            // subscription already uses this name.
            await checkTemplateNameAvailabilityAsync(request.Name, RequestSubscription!.Value.NormalSubscriptionId);
            if (!await IsTemplateNameAvailableAsync(request.Name))
            {
                throw new ApiException(ErrorCodes.TemplateNameAlreadyExists, $"A template already exists with name '{request.Name}' on subscription {RequestSubscription!.Value.NormalSubscriptionId}");
            }

            // The formatter is chosen by the requested format and must accept the requested kind;
            // for example, a format whose formatter rejects the public-key kind fails here before
            // anything is created.
            var certFormatter = certificateFormatterProvider.GetCertificateFormatter(request.Format);
            if (!certFormatter.SupportsKind(request.Kind))
            {
                throw new ApiException(ErrorCodes.InvalidTemplateFormat, $"The certificate type {request.Format} is incompatible with certificate kind {request.Kind}");
            }

            Template template;
            // Public-key templates get the PKTemplate subtype so they can carry key settings,
            // starting with Constants.SuggestedDefaultKeySize as the default key size.
            if (request.Kind == CertificateKinds.PKCertificate)
            {
                template = new PKTemplate
                {
                    Id = combProvider.Create(),
                    SubscriptionId = RequestSubscription!.Value.NormalSubscriptionId,
                    Name = request.Name,
                    Kind = request.Kind,
                    Format = request.Format,
                    AllowCustomValidity = true,//Always true for CPCertificates
                    DefaultKeySize = Constants.SuggestedDefaultKeySize
                };             
            }
            else
            {
                template = new Template
                {
                    Id = combProvider.Create(),
                    SubscriptionId = RequestSubscription!.Value.NormalSubscriptionId,
                    Name = request.Name,
                    Kind = request.Kind,
                    Format = request.Format,
                    AllowCustomValidity = true,//Always true for CPCertificates
                };               
            }

            // New templates start with the formatter's default parameters, so they are valid for
            // their format before the first update.
            template.SetParameters(certFormatter.GetDefaultTemplate());
            // The entity is added and the creation event recorded before the one SaveChangesAsync
            // call.
            EntitiesRepository.AddEntity(template);
            addEvent(EventTypes.TemplateCreated, template);
            await EntitiesRepository.SaveChangesAsync();
            return template;
        }

        public async Task<TTemplate> UpdateTemplateAsync<TTemplate, TTemplateData>(TTemplate template, TTemplateData data, TemplateParameters parameters)
            where TTemplate : Template
            where TTemplateData : BaseTemplateData
        {
            // A template's format is fixed at creation; parameters built for another format are
            // rejected before any field is touched.
            if (parameters.Format != template.Format)
            {
                throw new ApiException(ErrorCodes.InvalidTemplateFormat, $"Template {template.Id} is of format {template.Format}, but {parameters.Format} parameters were given");
            }

            var certFormatter = certificateFormatterProvider.GetCertificateFormatter(template.Format);
            // Validation runs before any assignment, so invalid parameters leave the template
            // unchanged.
            certFormatter.ValidateTemplate(parameters);

            // Each changed field adds an EntityChange holding the field name, the old value and
            // the new value; the list feeds the update event and decides whether anything is
            // saved.
            var changes = new List<EntityChange>();

            // The name check runs only when the name actually changes, so resubmitting the current
            // name does not collide with the template itself.
            if (data.Name != template.Name)
            {
                await checkTemplateNameAvailabilityAsync(data.Name, template.SubscriptionId);
                changes.Add(new EntityChange(nameof(data.Name), template.Name, data.Name));
                template.Name = data.Name;
            }
            if (data.Validity != template.Validity)
            {
                changes.Add(new EntityChange(nameof(data.Validity), template.Validity, data.Validity));
                template.Validity = data.Validity;
            }
            if (data.AllowCustomValidity != template.AllowCustomValidity)
            {
                changes.Add(new EntityChange(nameof(data.AllowCustomValidity), template.AllowCustomValidity, data.AllowCustomValidity));
                template.AllowCustomValidity = data.AllowCustomValidity;
            }
            // SequenceEqual is order-sensitive, so reordering the same policies counts as a
            // change. The old and new lists are recorded as JSON strings.
            if (!data.Policies.SequenceEqual(template.AllPolicies))
            {
                changes.Add(new EntityChange(nameof(template.AllPolicies), JsonConvert.SerializeObject(template.AllPolicies), JsonConvert.SerializeObject(data.Policies)));
                template.AllPolicies = data.Policies;
            }

            // Public-key fields apply only when the data is public-key data. Public-key data sent
            // for a plain template throws. Plain data sent for a PKTemplate leaves its key
            // settings untouched.
            if (data is BasePKTemplateData pkTemplateData)
            {
                if (template is not PKTemplate pkTemplate)
                {
                    throw new InvalidOperationException($"The template {template.Id} is not a PKTemplate");
                }

                // Key media constraints arrive in request form and are parsed into flags first, so
                // the comparison is between flag values.
                var keyMediaFlags = Util.ParseKeyMediaConstraints(pkTemplateData.KeyMediaConstraints);
                if (keyMediaFlags != pkTemplate.KeyMediaConstraints)
                {
                    changes.Add(new EntityChange(nameof(pkTemplateData.KeyMediaConstraints), pkTemplate.KeyMediaConstraints, keyMediaFlags));
                    pkTemplate.KeyMediaConstraints = keyMediaFlags;
                }
                if (pkTemplateData.MinimumKeySize != pkTemplate.MinimumKeySize)
                {
                    changes.Add(new EntityChange(nameof(pkTemplateData.MinimumKeySize), pkTemplate.MinimumKeySize, pkTemplateData.MinimumKeySize));
                    pkTemplate.MinimumKeySize = pkTemplateData.MinimumKeySize;
                }
                if (pkTemplateData.DefaultKeySize != pkTemplate.DefaultKeySize)
                {
                    changes.Add(new EntityChange(nameof(pkTemplateData.DefaultKeySize), pkTemplate.DefaultKeySize, pkTemplateData.DefaultKeySize));
                    pkTemplate.DefaultKeySize = pkTemplateData.DefaultKeySize;
                }
                if (pkTemplateData.RequireAgreementSignature != pkTemplate.RequireAgreementSignature)
                {
                    changes.Add(new EntityChange(nameof(pkTemplateData.RequireAgreementSignature), pkTemplate.RequireAgreementSignature, pkTemplateData.RequireAgreementSignature));
                    pkTemplate.RequireAgreementSignature = pkTemplateData.RequireAgreementSignature;
                }
            }

            // The formatter reports differences between the stored and the new parameters. The
            // parameters are replaced only when it finds at least one, and its changes join the
            // field changes in the same event.
            var formatChanges = certFormatter.CompareTemplates(template.GetParameters(), parameters);
            if (formatChanges.Any())
            {
                changes.AddRange(formatChanges);
                template.SetParameters(parameters);
            }

            // When nothing differs, no event is recorded and SaveChangesAsync is not called; the
            // template is returned as it was.
            if (changes.Any())
            {
                addEvent(EventTypes.TemplateUpdated, template, encodeChanges(changes));
                await EntitiesRepository.SaveChangesAsync();
            }
            return template;
        }

        public async Task<bool> IsTemplateNameAvailableAsync(string name)
        {
            EnsureNormalSubscriptionSpecified();
            return await isTemplateNameAvailableAsync(name, RequestSubscription!.Value.NormalSubscriptionId);
        }

        /// <summary>
        /// Counts only non-deleted templates of the given subscription, so a deleted template's
        /// name can be reused. It still calls EnsureNormalSubscriptionSpecified, so the update path
        /// also needs a normal subscription on the request.
        /// </summary>
        private async Task<bool> isTemplateNameAvailableAsync(string name, Guid subscriptionId)
        {
            EnsureNormalSubscriptionSpecified();
            return !await EntitiesRepository.Templates.AnyAsync(t => !t.IsDeleted
                                                                     && t.SubscriptionId == subscriptionId
                                                                     && t.Name == name);
        }

        /// <summary>
        /// Wraps the availability query in a throwing check for callers that must stop on a
        /// duplicate name.
        /// </summary>
        private async Task checkTemplateNameAvailabilityAsync(string name, Guid subscriptionId)
        {
            var unique = await isTemplateNameAvailableAsync(name, subscriptionId);
            if (!unique)
            {
                throw new ApiException(ErrorCodes.TemplateNameAlreadyExists, $"A template already exists with name '{name}' on subscription {subscriptionId}");
            }
        }

        public async Task<bool> GetCanDeleteTemplateAsync(Template template)
        {
            // Any order that references the template blocks deletion, whatever its state.
            // DeleteTemplateAsync does not call this check, so callers run it first.
            var hasOrders = await EntitiesRepository.Orders.AnyAsync(o => o.TemplateId == template.Id);
            return !hasOrders;
        }

        public async Task DeleteTemplateAsync(Template template)
        {
            // Only the flag is set; the row stays, so existing references to the template remain
            // valid.
            template.IsDeleted = true;
            addEvent(EventTypes.TemplateDeleted, template);
            await EntitiesRepository.SaveChangesAsync();
        }

        public async Task<string?> GetGrantIdCpfAsync(string userId)
        {
            // The claim that carries the CPF is named in the OIDC configuration; a null or empty
            // name means the provider has none and the lookup throws.
            var cpfClaimName = OidcConfig.Value.CpfClaim;
            if (String.IsNullOrEmpty(cpfClaimName))
            {
                throw new ApiException(ErrorCodes.CpfClaimNotAvailable, "The current OIDC provider does not have a CPF claim");
            }
            var grantIdClaims = await GrantIdUserService.GetUserClaimsAsync(userId);
            // Returns the first claim with that name, or null when the user has no such claim.
            return grantIdClaims
                .FirstOrDefault(c => c.Name == cpfClaimName)
                ?.Value;
        }

        public override async Task<List<UserModel>> ListTopGrantIdUsersAsync(string query, int limit)
        {
            // The identity provider applies the query and the limit, and its results are then
            // merged with local users.
            var grantIdUsers = await GrantIdUserService.QueryUsersAsync(query, limit, null);
            return await SelectGrantIdUsersAsync(grantIdUsers);
        }

        protected override async Task<List<UserModel>> SelectGrantIdUsersAsync(IEnumerable<Grant.Id.Api.Models.UserModel> grantUsers)
        {
            //Reconstruct the client model
            var grantIdUsers = grantUsers
                .Select(gu => ModelConverter.ConvertModel(gu));

            // Join the GrantId users with the Amplia users
            var subjects = grantIdUsers.Select(gu => gu.Subject);
            // One query loads every local user whose Subject appears among the provider's results,
            // together with their app subscriptions. Contains over the subject sequence is sent to
            // the database as a set filter.
            var existingUsers = await EntitiesRepository.Users
            .Where(u => subjects.Contains(u.Subject))
            .Include(u => u.AppSubscriptions)
            .ToListAsync();

            // The output follows the provider's order, one model per provider user.
            var models = new List<UserModel>();
            foreach (var gu in grantIdUsers)
            {
                // Users are matched by Subject. A match gets the full local model, built with an
                // extra agent-subscription lookup for each matched user.
                var user = existingUsers.FirstOrDefault(u => u.Subject == gu.Subject); //Is user an Amplia user?                              
                if (user != null)
                {
                    //Amplia user, localize subscriptions with Amplia roles
                    var model = ModelConverter.ToModel(user, RequestSubscription, await GetAgentSubscriptionsAsync(user));

                    //Return missing information from GrantIdUser
                    if (String.IsNullOrEmpty(user.Cpf))
                    {
                        // Local values win; the provider's CPF and phone fill in only when the
                        // local user has none.
                        model.Cpf = gu.Cpf;
                    }
                    if (String.IsNullOrEmpty(user.Phone))
                    {
                        model.Phone = gu.Phone;
                    }
                    models.Add(model);
                }
                else
                {
                    //Grant user, no subscriptions with Amplia roles available
                    models.Add(gu);
                }
            }
            return models;
        }

        public async Task<WebhookNotification> GetWebhookNotificationAsync(Guid id)
        {
            // A missing notification becomes WebhookNotificationNotFound instead of a null result.
            var notification = await EntitiesRepository.GetWebhookNotificationAsync(id);
            if (notification == null)
            {
                throw new ApiException(ErrorCodes.WebhookNotificationNotFound, $"Webhook notification not found: {id}");
            }
            return notification;
        }

        public async Task<string> GetWebhookNotificationResponseAsync(WebhookNotification notification)
        {
            // Only the response from the last failed delivery is stored, so a notification without
            // a failed delivery has nothing to return.
            if (notification.LastErrorResponseBlobIdOrNull == null)
            {
                throw new ApiException(ErrorCodes.WebhookNotificationResponseNotAvailable, $"The webhook notification {notification.Id} does not have a response available");
            }
            var blobId = notification.LastErrorResponseBlobIdOrNull.Value;
            var blobContent = await BlobStorage.GetAsync(BlobStorageFolders.WebhookResponses, blobId);
            // The stored bytes are decoded with the same fixed encoding constant used for webhook
            // responses.
            return Constants.WebhookResponseEncoding.GetString(blobContent);
            
        }

        public async Task<global::Melsano.Spa.Api.PaginatedSearchResponse<global::Melsano.Amplia.Api.Webhooks.WebhookNotificationSummary>> ListWebhookNotificationsAsync(global::Melsano.Spa.Api.PaginatedSearchParams searchParams)
        {
            // Scoping matches the template listing: filtered to the normal subscription when a
            // request subscription exists, unfiltered otherwise.
            IQueryable<WebhookNotification> query = EntitiesRepository.WebhookNotifications;
            if (RequestSubscription != null)
            {
                EnsureNormalSubscriptionSpecified();
                query = query.Where(w => w.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
            }
            // Ordering by Id in the requested direction gives stable pages across calls.
            query = query.OrderBy(w => w.Id, searchParams.Order);

            // The count is taken on the filtered query before paging, so it is the total. For
            // example, with 45 matches, offset 20 and limit 10, the page holds items 21 to 30 and
            // the count is 45.
            var count = await query.CountAsync();
            var page = await query
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .ToListAsync();
            // Each loaded notification is converted to its summary form and returned with the
            // total count.
            var models = page.Select(i => ModelConverter.ToSummary(i));
            return new global::Melsano.Spa.Api.PaginatedSearchResponse<global::Melsano.Amplia.Api.Webhooks.WebhookNotificationSummary>(models, count);
        }
    }
}
