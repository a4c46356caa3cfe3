/*
 * Stores and loads application data as UTF-8 JSON blobs, each addressed by a storage folder and a
 * storage id. Reads fetch the bytes, decode them as UTF-8 and deserialize them with
 * Newtonsoft.Json. Writes go through UpdateAsync, which serializes the value, writes it, and
 * returns the storage id so the caller can keep it for later reads. The typed wrappers fix the
 * folder for each kind of data, and document flows pass through ModelConverter on the way in and
 * out. Trust arbitrators and job arguments are encoded by their own serializers rather than by
 * JsonConvert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Melsano.Commons.TrustArbitrator.Pki;

namespace Melsano.Signer.Site.Services
{
    public class JsonService
    {
        private readonly BlobStorage blobStorage;
        private readonly ModelConverter mc;
        private readonly ILogger<JsonService> logger;
        private readonly ExceptionBuilder exception;

        public JsonService(BlobStorage blobStorage, ModelConverter mc, ILogger<JsonService> logger, ExceptionBuilder exception)
        {
            this.blobStorage = blobStorage;
            this.mc = mc;
            this.logger = logger;
            this.exception = exception;
        }
        /// <summary>
        /// Strict read: whatever blobStorage.GetAsync does for a missing blob reaches the caller,
        /// unlike getJsonIfExistsAsync, which tolerates absence.
        /// </summary>
        private async Task<string> getJsonAsync(BlobStorageFolders folder, string storageId)
        {
            var bytes = await blobStorage.GetAsync(folder, storageId);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The type argument alone decides the shape Newtonsoft builds from the stored text, and no
        /// schema check is made. A JSON literal null deserializes to default(T).
        /// </summary>
        public async Task<T> GetAsync<T>(BlobStorageFolders folder, string storageId)
        {
            string json = await getJsonAsync(folder, storageId);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Returns null only when the store itself reports no bytes, so callers can tell a missing
        /// blob apart from stored content.
        /// </summary>
        private async Task<string?> getJsonIfExistsAsync(BlobStorageFolders folder, string storageId)
        {
            var bytes = await blobStorage.GetIfExistsAsync(folder, storageId);
            if (bytes == null)
            {
                return null;
            }
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// For reference types, a missing blob yields null here. A caller cannot tell that case
        /// apart from a stored JSON null.
        /// </summary>
        public async Task<T?> GetIfExistsAsync<T>(BlobStorageFolders folder, string storageId)
        {
            string? json = await getJsonIfExistsAsync(folder, storageId);
            if (json == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// This method creates or overwrites a blob. With a null id, a fresh Guid string becomes
        /// the key and a new blob is written. With an existing id, the blob under that key is
        /// replaced. The returned id must be saved by the caller, or a newly created blob cannot be
        /// found again.
        /// </summary>
        public async Task<string> UpdateAsync<T>(BlobStorageFolders folder, string? storageId, T toSerialize)
        {
            if (storageId == null)
            {
                storageId = Guid.NewGuid().ToString();
            }
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(toSerialize));
            await blobStorage.PutAsync(folder, storageId, bytes);
            return storageId;
        }

        /// <summary>
        /// A null list still writes a blob, with both Emails and Recipients null. Passing a known
        /// storageId overwrites that blob in place instead of creating a new one.
        /// </summary>
        public async Task<string?> UpdateDocumentNotifiedEmailsJsonAsync(string? storageId, List<NotifiedEmailData>? notifiedEmails)
        {
            var emailsJson = notifiedEmails?.ConvertAll(e => new NotifiedEmailJson { Email = e.Email, Language = e.NotificationLanguage });

            var list = new NotifiedEmailsJson {
                // manter a propriedade Emails para retrocompatibilidade
                Emails = emailsJson?.ConvertAll(r => r.Email),
                Recipients = emailsJson
            };

            return await UpdateAsync(BlobStorageFolders.DocumentNotifiedEmailsJson, storageId, list);
        }


        /// <summary>
        /// This is a thin projection of GetDocumentNotifiedEmailsWithLanguageAsync that drops the
        /// language, so it shares that method's legacy fallback and null rules.
        /// </summary>
        public async Task<List<string>?> GetDocumentNotifiedEmailsAsync(string? storageId)
        {
            var recipients = await GetDocumentNotifiedEmailsWithLanguageAsync(storageId);
            return recipients?.ConvertAll(e => e.Email);
        }

        /// <summary>
        /// A null id short-circuits to null without touching storage, but a non-null id uses the
        /// strict GetAsync read.
        /// </summary>
        public async Task<List<NotifiedEmailData>?> GetDocumentNotifiedEmailsWithLanguageAsync(string? storageId)
        {
            if (storageId is null) { return null; }
            var emails = await GetAsync<NotifiedEmailsJson?>(BlobStorageFolders.DocumentNotifiedEmailsJson, storageId);
            if (emails is null) { return null; }

            // Recipients takes priority because it carries the language. Blobs that only have the
            // Emails list fall through to the branch below.
            if (emails.Recipients is not null)
            {
                return emails.Recipients.ConvertAll(r => new NotifiedEmailData
                {
                    Email = r.Email,
                    NotificationLanguage = r.Language
                });
            }
            // Legacy blobs with only Emails get a null NotificationLanguage. For example, ["a@x"]
            // becomes one entry with Email "a@x" and no language.
            return emails.Emails?.ConvertAll(e => new NotifiedEmailData
            {
                Email = e,
                NotificationLanguage = null
            });
        }

        /// <summary>
        /// The id is always passed as null, so every call writes a new blob under a new Guid rather
        /// than updating an earlier flow.
        /// </summary>
        public async Task<string> UpdateDocumentFlowDataAsync(DocumentFlowInformation model)
        {
            return await UpdateAsync(BlobStorageFolders.DocumentFlows, null, mc.ToJson(model));
        }

        public async Task<DocumentFlowInformation?> GetDocumentFlowDataAsync(string? storageId)
        {
            if (storageId == null) { return null; }
            // The stored DocumentFlowJson is converted back into the domain model by
            // ModelConverter. This mirrors the mc.ToJson step used on write.
            var json = await GetAsync<DocumentFlowJson>(BlobStorageFolders.DocumentFlows, storageId);
            return mc.ToModel(json);
        }

        /// <summary>
        /// The blob is read from the Settings folder and then mapped to the mail settings model by
        /// ModelConverter.
        /// </summary>
        public async Task<OrganizationMailSettingsModel?> GetMailSettingsModelAsync(string? mailSettingsStorageId)
        {
            var json = await GetMailSettingsAsync(mailSettingsStorageId);
            return mc.ToModel(json);
        }

        /// <summary>
        /// All of the settings getters below share the Settings folder and differ only in the type
        /// they deserialize to. A blob read with the wrong type parameter is not rejected by this
        /// code.
        /// </summary>
        public async Task<T?> GetSettingsModelAsync<T>(string? storageId) where T : class
        {
            return await GetAsync<T?>(BlobStorageFolders.Settings, storageId);
        }

        public async Task<PrinterFriendlySettingsJson?> GetPrinterFriendlySettingsAsync(string? storageId)
        {
            return await GetSettingsModelAsync<PrinterFriendlySettingsJson?>(storageId);
        }

        public async Task<ReminderSettingsJson?> GetReminderSettingsAsync(string? storageId)
        {
            return await GetSettingsModelAsync<ReminderSettingsJson?>(storageId);
        }

        public async Task<SignatureImageSettingsJson?> GetSignatureImageSettingsAsync(string? storageId)
        {
            return await GetSettingsModelAsync<SignatureImageSettingsJson?>(storageId);
        }

        public async Task<OrganizationGeneralSettingsJson?> GetOrganizationGeneralSettingsAsync(string? storageId)
        {
            return await GetSettingsModelAsync<OrganizationGeneralSettingsJson?>(storageId);
        }

        /// <summary>
        /// Only JSON parsing errors are translated here. They are logged with the storage id and
        /// then rethrown as an API error carrying TAGS_SETTINGS_DESERIALIZATION_FAILED, while other
        /// exceptions pass through unchanged.
        /// </summary>
        public async Task<OrganizationTagsSettingsJson?> GetOrganizationTagsSettingsAsync(string? storageId)
        {
            try
            {
                return await GetSettingsModelAsync<OrganizationTagsSettingsJson?>(storageId);
            }
            catch (JsonException e)
            {
                logger.LogError(e, "Error deserializing organization tags settings for storage id {StorageId}", storageId);
                throw exception.Api(e, ErrorCodes.TAGS_SETTINGS_DESERIALIZATION_FAILED);
            }

        }

        public async Task<ValidationStampSettingsJson?> GetValidationStampSettingsAsync(string? storageId)
        {
            return await GetSettingsModelAsync<ValidationStampSettingsJson?>(storageId);
        }

        public async Task<MailSettingsJson?> GetMailSettingsAsync(string? storageId)
        {
            return await GetSettingsModelAsync<MailSettingsJson?>(storageId);
        }

        /// <summary>
        /// The id rule is the same as in UpdateAsync: a null id creates a new settings blob, and an
        /// existing id is overwritten.
        /// </summary>
        public async Task<string> UpdateSettingsAsync<T>(string? storageId, T settings)
        {
            return await UpdateAsync(BlobStorageFolders.Settings, storageId, settings);
        }

        /// <summary>
        /// The text is decoded by TrustArbitratorFactory rather than JsonConvert. The constructor
        /// receives the second tuple item first, then the first item.
        /// </summary>
        public async Task<TrustArbitratorJson> GetTrustArbitratorAsync(Guid storageId)
        {
            var json = await getJsonAsync(BlobStorageFolders.TrustArbitrators, storageId.ToString());

            var taj = Commons.TrustArbitrator.Pki.TrustArbitratorFactory.Decode(json);

            return new TrustArbitratorJson(taj.Item2, taj.Item1);
        }

        /// <summary>
        /// The blob is written through TrustArbitratorFactory.Serialize so that it can be read back
        /// by the matching Decode call in GetTrustArbitratorAsync. It is keyed by the Guid's string
        /// form.
        /// </summary>
        public async Task UpdateTrustArbitratorAsync(Guid storageId, TrustArbitratorJson arbitrator)
        {
            var template = Commons.TrustArbitrator.Pki.TrustArbitratorFactory.Serialize(
                arbitrator.StandardPkis,
                arbitrator.TrustedRoots.ToList()
            );

            await blobStorage.PutAsync(BlobStorageFolders.TrustArbitrators, storageId.ToString(), System.Text.Encoding.UTF8.GetBytes(template));
        }

        /// <summary>
        /// A session that was never stored comes back as null instead of raising an error.
        /// </summary>
        public async Task<MarksSessionJson?> GetMarksSessionAsync(Guid storageId)
        {
            MarksSessionJson? json = await GetIfExistsAsync<MarksSessionJson>(BlobStorageFolders.MarksSessions,
                storageId.ToString());

            return json;
        }

        /// <summary>
        /// The caller chooses the Guid, so this call creates the blob or overwrites the session
        /// with the same id.
        /// </summary>
        public async Task UpdateMarksSessionAsync(Guid storageId, MarksSessionJson json)
        {
            await this.UpdateAsync(BlobStorageFolders.MarksSessions, storageId.ToString(), json);
        }


        // template recipientes
        public async Task<TemplateRecipientsJson?> GetTemplateRecipientsJsonAsync(string storageId)
        {
            return await GetAsync<TemplateRecipientsJson>(BlobStorageFolders.TemplateRecipients, storageId);
        }

        public async Task UpdateTemplateRecipientsJsonAsync(string storageId, TemplateRecipientsJson json)
        {
            await this.UpdateAsync(BlobStorageFolders.TemplateRecipients, storageId, json);
        }


        // templates
        public async Task<TemplateFormJson?> GetTemplateFormAsync(string storageId)
        {
            return await GetIfExistsAsync<TemplateFormJson>(BlobStorageFolders.TemplateForms, storageId);
        }

        /// <summary>
        /// Each save gets a new Guid, so saving the same template twice leaves two separate form
        /// blobs.
        /// </summary>
        public async Task<string> SaveTemplateFormAsync(Guid templateId, TemplateCreateFormRequest request)
        {
            string storageId = Guid.NewGuid().ToString();
            await this.UpdateAsync(BlobStorageFolders.TemplateForms, storageId, new TemplateFormJson
            {
                TemplateId = templateId,
                Values = request.Values,
            });

            return storageId;
        }

        /// <summary>
        /// Deleting an absent blob is delegated to DeleteIfExistsAsync, so callers do not need to
        /// check whether it exists first.
        /// </summary>
        public async Task DeleteTemplateFormAsync(string storageId)
        {
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.TemplateForms, storageId);
        }

        /// <summary>
        /// The payload comes from MultipleDocumentsJobArguments.Serialize rather than JsonConvert.
        /// GetMultipleDocumentsJobArgumentsAsync reads it back with JsonConvert, so the two formats
        /// must stay compatible.
        /// </summary>
        public async Task<string> SaveMultipleDocumentsJobArgumentsAsync(List<Guid> docIds)
        {
            var jobArguments = new MultipleDocumentsJobArguments
            {
                DocumentIds = docIds
            };
            string jobArgsBlobStorageId = Guid.NewGuid().ToString();
            await blobStorage.PutAsync(BlobStorageFolders.JobArgumentsJson, jobArgsBlobStorageId, jobArguments.Serialize());
            return jobArgsBlobStorageId;
        }

        public async Task<MultipleDocumentsJobArguments> GetMultipleDocumentsJobArgumentsAsync(string storageId)
        {
            return await GetAsync<MultipleDocumentsJobArguments>(BlobStorageFolders.JobArgumentsJson, storageId);
        }

        /// <summary>
        /// Any failure during deletion is logged and swallowed, so a leftover blob never interrupts
        /// the caller's flow.
        /// </summary>
        public async Task DeleteMultipleDocumentsJobArgumentsAsync(string storageId)
        {
            try
            {
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.JobArgumentsJson, storageId);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error deleting multiple documents job argument: {StorageId}", storageId);
            }

        }
    }
}
