/*
 * ASP.NET Core API under api/templates for creating, listing, reading, updating and deleting
 * document templates, processing uploaded template files, streaming template PDFs and managing
 * fill-in forms built from templates. Per-template actions first load the template from
 * TemplateRepository, then check a permission against that entity through the authorization
 * service, and only then hand the work to TemplateService. Create, list and file processing
 * instead resolve a subscription from an organization id through the base controller. The
 * share-key, saved-form and submit routes allow anonymous callers and go straight to the service.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers {
    [ApiController]
    [Route("api/templates")]
    public class TemplatesController : BusinessController {
        private readonly TemplateRepository templateRepository;
        /// <summary>
        /// Used only by Get, to turn the loaded entity into the returned model.
        /// </summary>
        private readonly ModelConverter mc;
        private readonly IAuthorizationService authService;
        private readonly TemplateService templateService;
        private readonly BlobStorage blobStorage;
        private readonly DocumentService documentService;

        public TemplatesController(BusinessService businessService, TemplateRepository templateRepository, ModelConverter mc, IAuthorizationService authService, TemplateService templateService, BlobStorage blobStorage, DocumentService documentService)
            : base(businessService) {
            this.templateRepository = templateRepository;
            this.mc = mc;
            this.authService = authService;
            this.templateService = templateService;
            this.blobStorage = blobStorage;
            this.documentService = documentService;
        }

        [HttpPost]
        public async Task<CreateTemplateResponse> Create(TemplateCreateRequest request) {
            // The check also yields the subscription id, which scopes the new template; the
            // response carries only the new id.
            var subscriptionId = await ValidatePermissionForSubscriptionAsync(request.OrganizationId, Permissions.UseAdvancedTemplateCreation);
            var template = await templateService.CreateAsync(request, subscriptionId);
            return new CreateTemplateResponse { Id = template.Id };
        }

        [HttpGet]
        public async Task<PaginatedSearchResponse<TemplateListModel>> List([FromQuery] PaginatedSearchParams searchParams, Guid? organizationId) {
            var subscriptionId = await ValidatePermissionForSubscriptionAsync(organizationId, Permissions.ListTemplates);
            return await templateRepository.ListBySubscriptionAsync(searchParams, subscriptionId, User, false);
        }

        [HttpGet("{id}")]
        public async Task<TemplateModel> Get(Guid id) {
            var template = await templateRepository.SelectByIdAsync(id, false, true);
            // Restricted templates need ViewRestrictedTemplates; any other template is readable
            // with the same permission used for listing.
            await authService.RequirePermissionAsync(User, template, template.IsRestricted ? Permissions.ViewRestrictedTemplates : Permissions.ListTemplates);

            // Runs on the entity before conversion, so the identifiers it fills appear in the
            // model built by mc.ToModel.
            await templateService.FillRecipientIdentifiersAsync(template);

            return mc.ToModel(template);
        }

        [HttpPut("{id}")]
        public async Task Update(Guid id, TemplateUpdateRequest request) {
            // The entity is loaded only to check the permission; the update itself goes by id.
            var template = await templateRepository.SelectByIdAsync(id, false, true);
            await authService.RequirePermissionAsync(User, template, Permissions.UpdateTemplate);

            await templateService.UpdateAsync(id, request);
        }

        [HttpDelete("{id}")]
        public async Task Delete(Guid id) {
            // Here the loaded entity itself is what the service deletes.
            var template = await templateRepository.SelectByIdAsync(id, false, false);
            await authService.RequirePermissionAsync(User, template, Permissions.DeleteTemplate);

            await templateService.DeleteAsync(template);
        }

        [HttpPost("process-file")]
        public async Task<TemplateFileProcessResponse> ProcessTemplateFileRequest(TemplateFileProcessRequest request) {
            await ValidatePermissionForSubscriptionAsync(request.OrganizationId, Permissions.UseAdvancedTemplateCreation);
            // A missing GeneratePreview value is treated as false.
            return await templateService.ProcessTemplateFileAsync(request.File, request.GeneratePreview.GetValueOrDefault());
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/preview")]
        public async Task<IActionResult> PreviewTemplateFile(Guid id, bool preview = false) {
            var template = await templateRepository.SelectByIdSimpleAsync(id, false);
            // A PDF template is served from StorageId; a non-PDF with a stored preview is served
            // from StoragePreviewId; a non-PDF without one falls back to StorageId. Whichever blob
            // is chosen is streamed as a PDF.
            var fileId = template.FileType == TemplateFileTypes.Pdf || !template.StoragePreviewId.HasValue ? template.StorageId : template.StoragePreviewId.Value;
            var pdfStream = await blobStorage.OpenReadAsync(BlobStorageFolders.Templates, fileId.ToString());
            var contentType = "application/pdf";
            // With no download name the browser can show the PDF inline; otherwise the name is
            // built from the template's, so "Contract.docx" is sent as "Contract.pdf".
            if (preview) return File(pdfStream, contentType);
            return File(pdfStream, contentType, Path.GetFileNameWithoutExtension(template.Name) + ".pdf");
        }

        [HttpGet("{id}/form")]
        public async Task<TemplateFormModel> GetForm(Guid id) {
            var template = await templateRepository.SelectByIdAsync(id, false, false);
            await authService.RequirePermissionAsync(User, template, Permissions.CreateTemplateForm);

            // The returned form model comes straight from the service, unchanged.
            var ret = await templateService.GetFormModelAsync(template, null, false);

            return ret;
        }

        [HttpPost("{id}/forms")]
        public async Task<TemplateCreateFormResponse> CreateForm(Guid id, TemplateCreateFormRequest request) {
            var template = await templateRepository.SelectByIdAsync(id, false, false);
            await authService.RequirePermissionAsync(User, template, Permissions.CreateTemplateForm);

            var formId = await templateService.CreateFormAsync(template, request);

            return new TemplateCreateFormResponse {
                Id = formId
            };
        }

        [HttpDelete("forms/{id}")]
        public async Task DeleteForm(string id) {
            // The form part of the pair is discarded; only its template is needed for the
            // permission check and the delete.
            var (_, template) = await templateRepository.GetFormAndTemplateAsync(id);
            await authService.RequirePermissionAsync(User, template, Permissions.DeleteTemplateForm);

            await templateService.DeleteFormAsync(id, template);
        }

        [AllowAnonymous]
        [HttpGet("keys/{key}/form")]
        public Task<TemplateFormModel> GetFormByKey(Guid key) {
            // The form is looked up by its share key alone, with no permission check in this
            // controller.
            return templateService.GetFormByShareKeyAsync(key);
        }

        [AllowAnonymous]
        [HttpGet("forms/{id}")]
        public Task<TemplateFormModel> GetSavedForm(string id) {
            // User is passed on even though the route allows anonymous callers, so it may be an
            // unauthenticated principal.
            return templateService.GetFormAsync(id, User);
        }

        [AllowAnonymous]
        [HttpPost("form")]
        public Task<TemplateFormSubmitResponse> SubmitForm(TemplateFormSubmitRequest request) {
            // The document service is handed to the template service, which does the whole
            // submission.
            return templateService.SubmitFormAsync(request, documentService);
        }
    }
}
