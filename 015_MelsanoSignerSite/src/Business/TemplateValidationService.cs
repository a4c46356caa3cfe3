/*
 * Validates template definitions and the values submitted against them. Most problems are added as
 * model errors through the business service rather than thrown, so one call can report several of
 * them. Structural failures throw API exceptions instead: an empty field list, undeclared file
 * columns, unknown field ids, or a folder from another subscription. A recipient attribute may be
 * plain text or a field-key reference. When a template is defined, references are checked against
 * the declared fields; when it is used, they are resolved against the submitted values, and the
 * resolved values build participants. Flow actions gathered on either path are passed as a batch
 * to the flow action service, together with the template's signature type and scope ids.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Melsano.Signer.Site.Business
{
    public class TemplateValidationService
    {
        private readonly BusinessService business;
        private readonly FlowActionService flowActionService;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly ExceptionBuilder exception;
        private readonly ModelConverter mc;
        private readonly GeneralConfig generalConfig;
        private readonly FolderRepository folderRepository;
        private readonly IdentifierScopeConfig identifierScopeConfig;

        public TemplateValidationService(BusinessService business, FlowActionService flowActionService,
            IdentifierHandlerProvider identifierHandlerProvider, ExceptionBuilder exception,
            ModelConverter mc, IOptions<GeneralConfig> generalConfig,
            FolderRepository folderRepository, IOptions<IdentifierScopeConfig> identifierScopeConfig)
        {
            this.business = business;
            this.flowActionService = flowActionService;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.exception = exception;
            this.mc = mc;
            // The options values are read once here, so configuration is fixed for the lifetime of
            // this service instance.
            this.generalConfig = generalConfig.Value;
            this.folderRepository = folderRepository;
            this.identifierScopeConfig = identifierScopeConfig.Value;
        }

        /// <summary>
        /// Checks each recipient by its type and collects flow-action models only for predefined
        /// recipients. It then applies the rules that span recipients and validates the collected
        /// actions as a batch. Errors are indexed under "Recipients", so a problem on the third
        /// recipient is reported at Recipients[2].
        /// </summary>
        public async Task ValidateRecipientsAsync<T>(TemplateData data, Dictionary<string, T> fieldValues) where T : TemplateFieldData
        {
            var flowActions = new List<FlowActionCreateModel>();

            // Counts every flagged recipient, including ones already reported as invalid below.
            // With two flagged recipients, each gets its own errors and the "only once" error is
            // added as well.
            int recipientConfiguredToPerformAfterCapture = 0;
            var model = $"{nameof(data.Recipients)}";

            for (int i = 0; i < data.Recipients.Count; i++)
            {
                var recipient = data.Recipients[i];
                switch (recipient.RecipientType)
                {
                    // A post-defined recipient carries no user data here, so only its title and
                    // its compatibility with share links are checked.
                    case TemplateRecipientTypes.PostDefinedByUser:
                        if (data.ShareLinkEnabled)
                        {
                            business.AddIndexedModelError(model, i, nameof(recipient.RecipientType), "Postdefined recipients cannot be used when share link is enabled");
                        }
                        if (string.IsNullOrEmpty(recipient.Title))
                        {
                            business.AddIndexedModelError(model, i, nameof(recipient.Title), "Postdefined recipients must have a valid title");
                        }
                        break;
                    // Recipients defined by fields are not added to flowActions. Their
                    // participants are built later from submitted values by
                    // ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync.
                    case TemplateRecipientTypes.DefinedByFields:
                        this.ValidateRecipientDefinedByFields($"{model}[{i}]", recipient, data, fieldValues);
                        break;
                    case TemplateRecipientTypes.PreDefined:
                        // A null SignRuleUsers list stays null through the null-conditional
                        // operator, rather than becoming an empty list.
                        flowActions.Add(mc.ToModel(recipient, mc.ToModel(recipient.User), recipient.SignRuleUsers?.Select(ToParticipantUserModel<T>).ToList(), recipient.PerformActionAfterCapture));
                        break;
                }

                // This check applies to every recipient type. The three conditions are
                // independent, so one recipient can collect all three errors.
                if (recipient.PerformActionAfterCapture)
                {
                    if (!data.ShareLinkEnabled)
                        business.AddIndexedModelError(model, i, nameof(recipient.PerformActionAfterCapture), "PerformActionAfterCapture is allowed only when ShareLinkEnabled is enabled");
                    if (recipient.Step != 1)
                        business.AddIndexedModelError(model, i, nameof(recipient.PerformActionAfterCapture), "PerformActionAfterCapture can only be defined on the first step of the flow actions");
                    if (recipient.RecipientType == TemplateRecipientTypes.PostDefinedByUser)
                        business.AddIndexedModelError(model, i, nameof(recipient.PerformActionAfterCapture), "PerformActionAfterCapture can't be enabled on a post-defined recipient");

                    recipientConfiguredToPerformAfterCapture++;
                }
            }

            if (recipientConfiguredToPerformAfterCapture > 1)
            {
                business.AddModelError(model, "PerformActionAfterCapture can be defined only once");
            }

            // An empty recipient list passes this check when share link is disabled.
            if (data.ShareLinkEnabled && !data.Recipients.Any())
            {
                business.AddModelError(model, "At least one recipient is required when ShareLinkEnabled is enabled");
            }

            // Runs even if errors were added above, and even when flowActions is empty, for
            // example when every recipient is post-defined.
            await ValidateTemplateFlowActionsAsync(model, data, flowActions);
        }


        /// <summary>
        /// Name and email are always validated as required inputs. Identifier and phone are
        /// validated when configuration or the flow action demands them, or when a value is
        /// present. In the optional case, a referenced field does not have to be marked IsRequired.
        /// For example, a phone that is not needed for SMS but points to a field key must reference
        /// a Phone field, which may be optional.
        /// </summary>
        public void ValidateRecipientDefinedByFields<T>(string model, TemplateRecipientModel recipient, TemplateData data, Dictionary<string, T> fields) where T : TemplateFieldData
        {
            // Decides both whether the phone is validated and whether a referenced phone field
            // must be required.
            var requireSignatureBySMSValidations = FlowActionService.DoesFlowActionRequirePhoneNumber(recipient);
            var requireIdentifierValidations = identifierScopeConfig.IsIdentifierRequired(recipient.User?.IdentifierType);

            this.ValidateDefinedByFieldsInput(model + ".Name", recipient.User.Name, true, TemplateFieldTypes.Name, fields);
            this.ValidateDefinedByFieldsInput(model + ".Email", recipient.User.Email, true, TemplateFieldTypes.Email, fields);

            if (requireIdentifierValidations || !string.IsNullOrEmpty(recipient.User.Identifier))
            {
                this.ValidateDefinedByFieldsInput(model + ".Identifier", recipient.User.Identifier, true, TemplateFieldTypes.Identifier, fields, requireIdentifierValidations);
            }

            if (requireSignatureBySMSValidations || !string.IsNullOrEmpty(recipient.User.Phone))
            {
                this.ValidateDefinedByFieldsInput(model + ".Phone", recipient.User.Phone, true, TemplateFieldTypes.Phone, fields, requireSignatureBySMSValidations);
            }
        }

        /// <summary>
        /// Input without the key prefix is treated as plain text. Prefixed input is reduced to its
        /// key name and looked up among the declared fields. The referenced field must have exactly
        /// allowedType. When requiredField is set, it must also be IsRequired, so that a value will
        /// exist when the template is used. Both the type error and the required error can be added
        /// for one input.
        /// </summary>
        public void ValidateDefinedByFieldsInput<T>(string model, string inputValue, bool allowPlainText, TemplateFieldTypes allowedType, Dictionary<string, T> fields, bool requiredField = true)
            where T : TemplateFieldData
        {
            if (!TemplateService.MatchKeyPrefix(inputValue))
            {
                ValidateDefinedByFieldsInputPlainTextValue(model, inputValue, allowPlainText, allowedType);
                return;
            }

            if (!fields.TryGetValue(TemplateService.ExtractFieldKeyName(inputValue), out var field))
            {
                business.AddModelError(model, $"Field key {inputValue} was not found in field list");
            }
            else
            {
                if (field.Type != allowedType)
                {
                    business.AddModelError(model, $"Referenced field {inputValue} must be of type {allowedType}");
                }
                if (requiredField && !field.IsRequired)
                {
                    business.AddModelError(model, $"Referenced field {inputValue} must be a required field ({nameof(field.IsRequired)} = true)");
                }
            }
        }

        /// <summary>
        /// Returns false with an error when plain text is disallowed or the value is empty.
        /// Otherwise the result comes from the type check.
        /// </summary>
        public bool ValidateDefinedByFieldsInputPlainTextValue(string model, string inputValue, bool allowPlainText, TemplateFieldTypes allowedType)
        {
            if (!allowPlainText)
            {
                business.AddModelError(model, $"Field key reference is required, a default text value is not allowed");
                return false;
            }
            else
            {
                // Empty plain text is reported as a missing required property, so an empty name or
                // email never passes.
                if (string.IsNullOrEmpty(inputValue))
                {
                    business.AddRequiredPropertyModelError(model);
                    return false;
                }
                else
                {
                    // Name has no case in ValidateFieldTypeInputValue, so any non-empty plain-text
                    // name is accepted.
                    return this.ValidateFieldTypeInputValue(model, inputValue, allowedType);
                }
            }
        }

        /// <summary>
        /// Validates field valus based on its type. Returns true if it's valid and false if it's invalid
        /// It will add a model validation error for each invalid field
        /// </summary>
        public bool ValidateFieldInputValue(string model, string inputValue, TemplateField field)
        {
            // Null and empty values only are accepted when the field is not required or in case it's a global hidden field
            if (string.IsNullOrEmpty(inputValue) && !field.IsRequired && field.Type != TemplateFieldTypes.GlobalHiddenField)
            {
                // Required fields and global hidden fields with empty input fall through to the
                // type checks. Whether they fail depends on the type's rule; a Date field, for
                // instance, accepts empty input.
                return true;
            }

            switch (field.Type)
            {
                case TemplateFieldTypes.SingleSelectionList:
                    // Rejects only when the allowed list exists and lacks the value. A missing
                    // config or list makes the comparison null rather than false, so the value is
                    // accepted.
                    if (field?.Config?.AllowedValues?.Contains(inputValue) == false)
                    {
                        business.AddModelError(model, $"The field value must be one of the allowed values defined on the template");
                        return false;
                    }
                    break;
                case TemplateFieldTypes.GlobalHiddenField:
                    var positiveValue = field.Config?.PositiveValue;
                    var negativeValue = field.Config?.NegativeValue;

                    // string.Equals is an ordinal, case-sensitive comparison. If the positive
                    // value is "Yes", the input "yes" is rejected unless it matches the negative
                    // value exactly.
                    if (!string.Equals(positiveValue, inputValue) && !string.Equals(negativeValue, inputValue))
                    {
                        business.AddModelError(model, $"The field value must match either the positive value '{positiveValue}' or the negative value '{negativeValue}' as defined on the template");
                        return false;
                    }

                    break;
                default:
                    // Any other type goes to the shared type check, which accepts types it has no
                    // case for.
                    return this.ValidateFieldTypeInputValue(model, inputValue, field.Type);
            }

            return true;
        }

        /// <summary>
        /// Shared by definition-time and use-time validation. It returns false and adds one error
        /// on the first failing rule, and returns true for types without a case. Only the Date case
        /// explicitly lets empty input through.
        /// </summary>
        public bool ValidateFieldTypeInputValue(string model, string inputValue, TemplateFieldTypes fieldType)
        {
            // The handler's Name and CompanyIdentifierName appear in the error messages, so the
            // wording follows the configured handler.
            var identifierHandler = identifierHandlerProvider.GetHandler();

            switch (fieldType)
            {
                case TemplateFieldTypes.Email:
                    // Uses the framework's data-annotation format check on the text only.
                    if (!new EmailAddressAttribute().IsValid(inputValue))
                    {
                        business.AddModelError(model, "The email is invalid");
                        return false;
                    }
                    break;
                case TemplateFieldTypes.Identifier:
                    if (!identifierHandler.IsValid(inputValue))
                    {
                        business.AddModelError(model, $"{identifierHandler.Name} is invalid");
                        return false;
                    }
                    break;
                case TemplateFieldTypes.Phone:
                    if (!PhoneNumberParser.IsValid(inputValue))
                    {
                        business.AddModelError(model, "Invalid cell number");
                        return false;
                    }
                    break;
                case TemplateFieldTypes.Date:
                    if (!string.IsNullOrEmpty(inputValue))
                    {
                        // Parsing is exact against the default culture's short date pattern, with
                        // DateTimeStyles.None. Input with a time part, surrounding whitespace or a
                        // different separator therefore fails.
                        var defaultCulture = generalConfig.GetDefaultCultureInfo();
                        var dateFormat = defaultCulture.DateTimeFormat.ShortDatePattern;

                        var success = DateTime.TryParseExact(inputValue, dateFormat, defaultCulture, DateTimeStyles.None, out var date);
                        if (!success)
                        {
                            business.AddModelError(model, "Invalid date");
                            return false;
                        }
                    }

                    break;
                case TemplateFieldTypes.CompanyIdentifier:
                    if (!identifierHandler.IsValidCompanyIdentifier(inputValue))
                    {
                        business.AddModelError(model, $"{identifierHandler.CompanyIdentifierName} is invalid");
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// The definition-time overload passes OrganizationId as the subscription id.
        /// </summary>
        public async Task ValidateTemplateFlowActionsAsync(string model, TemplateData template, List<FlowActionCreateModel> flowActions)
        {
            await ValidateTemplateFlowActionsAsync(model, flowActions, template.SignatureType, template.SecurityContextId, template.OrganizationId);
        }

        /// <summary>
        /// The entity overload passes the stored template's SubscriptionId.
        /// </summary>
        public async Task ValidateTemplateFlowActionsAsync(string model, Entities.Template template, List<FlowActionCreateModel> flowActions)
        {
            await ValidateTemplateFlowActionsAsync(model, flowActions, template.SignatureType, template.SecurityContextId, template.SubscriptionId);
        }

        public async Task ValidateTemplateFlowActionsAsync(string model, List<FlowActionCreateModel> flowActions, SignatureTypes signatureType, Guid? securityContextId, Guid? subscriptionId = null)
        {
            // An empty observer list is passed, so only the given flow actions are validated.
            // Errors are reported under the caller's model path.
            await flowActionService.ValidateFlowActionsAsync(flowActions, new List<ObserverCreateModel>(), false, null, default, null, true, model, false, false, signatureType, securityContextId, subscriptionId, false);
        }

        /// <summary>
        /// Runs two passes. The first checks each supplied value against its field definition, and
        /// reports unknown keys unless ignoreNotFound is set. The second requires every IsRequired
        /// field to appear as a key in fieldValues; it checks presence only. For example, a
        /// required key that is absent is skipped by the first pass, and the second pass reports "A
        /// value for required field {k} must be provided" at model.k.
        /// </summary>
        public void ValidateFieldValues<T>(string model, Dictionary<T, TemplateField> fields, Dictionary<T, string> fieldValues, bool ignoreNotFound = false, bool validateRequiredFields = true)
        {
            foreach (var fieldInput in fieldValues)
            {
                var requestModel = $"{model}.{fieldInput.Key}";

                if (!fields.TryGetValue(fieldInput.Key, out var field))
                {
                    if (!ignoreNotFound)
                    {
                        // The tripled braces produce literal braces, so key "age" yields "Field
                        // {age} has not been found on template".
                        business.AddModelError(requestModel, $"Field {{{fieldInput.Key}}} has not been found on template");
                    }
                }
                else
                {
                    this.ValidateFieldInputValue(requestModel, fieldInput.Value, field);
                }
            }

            if (!validateRequiredFields)
            {
                return;
            }

            var missingRequiredFields = fields.Where(f => f.Value.IsRequired);
            foreach (var fieldRequired in missingRequiredFields)
            {
                var requestModel = $"{model}.{fieldRequired.Key}";

                if (!fieldValues.TryGetValue(fieldRequired.Key, out var _))
                {
                    business.AddModelError(requestModel, $"A value for required field {{{fieldRequired.Key}}} must be provided");
                }
            }
        }

        /// <summary>
        /// Falls back to the template's own recipients defined by keys when none are passed. A
        /// recipient whose values fail resolution returns null and is skipped, so the returned list
        /// can be partial. The recorded model errors are the only signal of that failure. The batch
        /// flow-action validation runs only when at least one participant was built.
        /// </summary>
        public async Task<List<FlowActionCreateModel>> ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync(string model, Entities.Template template, Dictionary<string, string> fieldValues, List<TemplateRecipientModel> recipientsDefinedByFields = null)
        {
            var flowActionsCreatedFromFields = new List<FlowActionCreateModel>();

            if (recipientsDefinedByFields == null)
                recipientsDefinedByFields = template.TemplateRecipientsDefinedByKeys;

            for (int i = 0; i < recipientsDefinedByFields.Count; i++)
            {
                // The error path always uses "recipientsDefinedByFields[i]", whether the list came
                // from the caller or from the template.
                var participant = this.ValidateAndCreateParticipantFromDefinedByFieldsRecipient($"{model}.recipientsDefinedByFields[{i}]", recipientsDefinedByFields[i], fieldValues);
                if (participant != null)
                {
                    flowActionsCreatedFromFields.Add(participant);
                }
            }

            if (flowActionsCreatedFromFields.Any())
            {
                await this.ValidateTemplateFlowActionsAsync(model, template, flowActionsCreatedFromFields);
            }

            return flowActionsCreatedFromFields;
        }

        /// <summary>
        /// Unlike definition-time validation, a phone or identifier that is present makes that
        /// attribute mandatory to resolve. All four extractions run before the null check, so every
        /// failing attribute records its own error. Sign rule users are set to an empty list.
        /// </summary>
        public FlowActionCreateModel ValidateAndCreateParticipantFromDefinedByFieldsRecipient(string model, TemplateRecipientModel recipient, Dictionary<string, string> fieldValues)
        {
            var requireSignatureBySMSValidations = FlowActionService.DoesFlowActionRequirePhoneNumber(recipient) || !string.IsNullOrEmpty(recipient.User.Phone);
            var requireIdentifierValidations = identifierScopeConfig.IsIdentifierRequired(recipient.User?.IdentifierType) || !string.IsNullOrEmpty(recipient.User.Identifier);

            var name = ValidateAndExtractInputDefinedByFieldValue(model + ".Name", recipient.User.Name, true, TemplateFieldTypes.Name, fieldValues);
            var email = ValidateAndExtractInputDefinedByFieldValue(model + ".Email", recipient.User.Email, true, TemplateFieldTypes.Email, fieldValues);
            var phone = !requireSignatureBySMSValidations ? null : ValidateAndExtractInputDefinedByFieldValue(model + ".Phone", recipient.User.Phone, true, TemplateFieldTypes.Phone, fieldValues);
            var identifier = !requireIdentifierValidations ? null : ValidateAndExtractInputDefinedByFieldValue(model + ".Identifier", recipient.User.Identifier, true, TemplateFieldTypes.Identifier, fieldValues);

            // A single failed resolution drops the whole participant, for example an identifier
            // key with no submitted value.
            if (name == null || email == null || (requireSignatureBySMSValidations && phone == null) || (requireIdentifierValidations && identifier == null))
            {
                return null;
            }

            var user = new ParticipantUserModel
            {
                Identifier = identifier,
                Email = email,
                Name = name,
                Phone = phone
            };

            return mc.ToModel(recipient, user, new List<ParticipantUserModel>(), recipient.PerformActionAfterCapture);
        }

        /// <summary>
        /// Plain text is returned unchanged once it passes validation. A key reference is resolved
        /// by its extracted key name in fieldValues, and the resolved value is checked against
        /// allowedType rather than against the field's declared type. The method returns null after
        /// adding an error. A missing key is reported with the full prefixed input.
        /// </summary>
        public string ValidateAndExtractInputDefinedByFieldValue(string model, string inputValue, bool allowPlainText, TemplateFieldTypes allowedType, Dictionary<string, string> fieldValues)
        {
            if (!TemplateService.MatchKeyPrefix(inputValue))
            {
                if (!ValidateDefinedByFieldsInputPlainTextValue(model, inputValue, allowPlainText, allowedType))
                {
                    return null;
                }
                else
                {
                    return inputValue;
                }
            }

            if (!fieldValues.TryGetValue(TemplateService.ExtractFieldKeyName(inputValue), out var fieldValue))
            {
                business.AddModelError(model, $"No value for field with key {inputValue} was provided");
                return null;
            }

            if (!ValidateFieldTypeInputValue(model, fieldValue, allowedType))
            {
                return null;
            }

            return fieldValue;
        }

        /// <summary>
        /// Throws when either collection is empty or when the file uses undeclared keys. Per-field
        /// problems are added as indexed errors. The returned dictionary keeps the first field for
        /// each key: with duplicates at indexes 0 and 3, it holds index 0 and the error is reported
        /// at fields[3].Key.
        /// </summary>
        public Dictionary<string, T> ValidateFields<T>(List<T> fields, HashSet<string> fieldsFileSet) where T : TemplateFieldData
        {
            var fieldDictionary = new Dictionary<string, T>();

            // An empty set of file columns throws even when fields are declared.
            if (!fields.Any() || !fieldsFileSet.Any())
            {
                throw exception.Api(ErrorCodes.TemplateDefinitionInvalid, null);
            }

            // Check if all fields user passed on file must already have been declared
            var unknowFileFields = fieldsFileSet.Where(f => !fields.Exists(tf => tf.Key == f)).ToList();
            // Keys are compared with ==, which is case-sensitive, so column "Email" does not match
            // key "email". Every unknown column is reported in a single comma-separated list.
            if (unknowFileFields.Any())
            {
                throw exception.Api(ErrorCodes.FieldsOnFileAreNotDefinedAsTemplateFields, new { fieldFileColKeys = unknowFileFields.ToCommaSeparatedString() });
            }

            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                var model = (nameof(fields));

                // SingleSelectionList field must have the at least one allowed value
                if (field.Type == TemplateFieldTypes.SingleSelectionList)
                {
                    // An empty list gets one error. The loop below adds at most one more, because
                    // it breaks at the first blank entry.
                    if (field.AllowedValues.Count == 0)
                    {
                        business.AddIndexedModelError(model, i, nameof(field.AllowedValues), "At least one value must be provided in AllowedValues");
                    }

                    foreach (var item in field.AllowedValues)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            business.AddIndexedModelError(model, i, nameof(field.AllowedValues), "The allowed value must be provided");
                            break;
                        }
                    }
                }
                else if (field.Type == TemplateFieldTypes.GlobalHiddenField && string.IsNullOrEmpty(field.PositiveValue))
                {
                    // Only the positive value is mandatory. The negative value may be missing, and
                    // ValidateFieldInputValue still accepts an input equal to either value.
                    business.AddIndexedModelError(model, i, nameof(field.PositiveValue), "The positive value must be provided");
                }

                // TryAdd keeps the first field for a key, so later duplicates are reported and
                // left out of the returned dictionary.
                if (!fieldDictionary.TryAdd(field.Key, field))
                {
                    business.AddIndexedModelError(model, i, nameof(field.Key), $"The key {{{field.Key}}} has already been used. The field key must be unique");
                }
            }

            return fieldDictionary;
        }

        /// <summary>
        /// Every id must match the Id of one of the template's fields. All unmatched ids go into
        /// one exception, and an unmatched id passed twice is listed twice.
        /// </summary>
        public void ValidateFieldIds(Entities.Template template, List<Guid> fieldIds)
        {
            var invalidIds = fieldIds.FindAll(fid => !template.TemplateFields.Any(f => f.Id == fid));

            if (invalidIds.Any())
            {
                throw exception.Api(ErrorCodes.TemplateDefinitionsImportInvalidFieldIdsPassed, new { fields = invalidIds.Select(k => k.ToString()).ToCommaSeparatedString() });
            }
        }

        /// <summary>
        /// For each post-defined template recipient, finds the flow action with the same
        /// TemplateRecipientId and copies the recipient's data onto it. A recipient without an Id
        /// can never match. A null recipient list leaves the flow actions untouched.
        /// </summary>
        public void LoadAndValidateFlowPostdefinedRecipients(List<FlowActionCreateModel> flowActions, Entities.Template template)
        {
            // Map the post defined steps only now
            var model = "FlowActions";

            template.TemplatePostdefinedRecipients?.ForEach(recipient =>
            {
                var faction = recipient.Id.HasValue ? flowActions.Find(fa => fa.TemplateRecipientId == recipient.Id) : null;
                if (faction == null)
                {
                    business.AddModelError(model, $"Could not find action for template recipient with title {recipient.Title}");
                }

                recipient.CopyTo(faction);
            });
        }

        /// <summary>
        /// Returns null when no folder id is given. Otherwise the loaded folder must belong to the
        /// given subscription, or FolderInvalid is thrown.
        /// </summary>
        public async Task<Entities.Folder> ValidateAndLoadTemplateFolderAsync(TemplateData data, Guid subscriptionId)
        {
            if (data.FolderId != null)
            {
                var folder = await folderRepository.SelectByIdAsync(data.FolderId.Value, false);
                if (folder.SubscriptionId != subscriptionId)
                {
                    throw exception.Api(ErrorCodes.FolderInvalid, null);
                }
                return folder;
            }

            return null;
        }

        /// <summary>
        /// Wraps the converter's user overload as a method group for the Select that maps sign rule
        /// users.
        /// </summary>
        private ParticipantUserModel ToParticipantUserModel<T>(RecipientUserModel u) where T : TemplateFieldData => mc.ToModel(u);
    }
}
