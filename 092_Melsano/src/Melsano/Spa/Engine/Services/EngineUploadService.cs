/*
 * Accepts uploaded files from an HTTP request and stores them in blob storage, either in one pass
 * or as byte-range segments tied to a ticket from StartSegmentedUploadAsync. Both paths read the
 * multipart form through FileStreamingHelper, turn the returned form fields into a FileModel,
 * check its content type and extension against the MIME type service, and give it an id and a
 * download link. A segmented upload returns a model only once its final segment arrives.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using HeaderNames = Microsoft.Net.Http.Headers.HeaderNames;

namespace Melsano.Spa.Engine.Services;

public class EngineUploadService<TBlobStorageFolders> : IUploadService
{
	/// <summary>
	/// Used both as the form field that holds the file name and as the error key when the extension
	/// check fails.
	/// </summary>
	private const string NameParameter = "name";

	protected readonly IBlobStorage<TBlobStorageFolders> BlobStorage;
	protected readonly IAccessTicketProvider AccessTicketProvider;
	protected readonly IMimeTypeService MimeTypeService;

	private readonly ILogger<EngineUploadService<TBlobStorageFolders>> logger;


	public EngineUploadService(IBlobStorage<TBlobStorageFolders> blobStorage, IAccessTicketProvider accessTicketProvider,
		IMimeTypeService mimeTypeService, ILogger<EngineUploadService<TBlobStorageFolders>> logger)
	{
		BlobStorage = blobStorage;
		this.AccessTicketProvider = accessTicketProvider;
		this.MimeTypeService = mimeTypeService;
		this.logger = logger;
	}


	public virtual async Task<string> StartSegmentedUploadAsync()
	{
		return await BlobStorage.StartSegmentedUploadAsync(
			CommonBlobStorageFolders.Uploads.Cast<TBlobStorageFolders>(), Guid.NewGuid().ToString());
	}

	public virtual async Task<FileModel?> UploadAsync(HttpRequest request,
		string? segmentedUploadTicket = null, string? user = null)
	{
		// The segmented path needs all five conditions. Without a ticket, or with a missing or
		// non-byte range, the request falls through to the one-shot path.
		if (ContentRangeHeaderValue.TryParse(request.Headers[HeaderNames.ContentRange], out var contentRange)
			&& contentRange.HasRange && contentRange.HasLength && contentRange.Unit == "bytes" && segmentedUploadTicket != null)
		{
			// Uploading segmented.
			var segmentNumber = contentRange.From!.Value / BlobStorage.SegmentLength;
			var formDictionary = await FileStreamingHelper.StreamFileAsync(request, null,
				async (segmentStream, _, _) => await BlobStorage.UploadSegmentAsync(segmentedUploadTicket, (int)segmentNumber, segmentStream));

			var file = createFileModelFromFormDictionary(formDictionary);

			logger.LogInformation(EventIds.SegmentUploadCompleted, "Segment uploaded by {User}: {FileName} {ContentType} {SegmentNumber} ({SegmentLength})",
				user, file.Name, file.ContentType, segmentNumber, BlobStorage.SegmentLength);

			ValidateFileModel(file);

			// For a total Length of 3500, the last range ends at byte 3499. A range that ends
			// earlier returns null further down.
			if (contentRange.To == contentRange.Length - 1)
			{
				// Last content segment received.
				await BlobStorage.CompleteSegmentedUploadAsync(segmentedUploadTicket, (int)segmentNumber + 1);
				var (_, uploadIdStr) = await BlobStorage.GetSegmentedUploadInfoAsync(segmentedUploadTicket);

				// The stored upload id must parse as a Guid, or the Guid constructor throws. This
				// call validates the model again before the id and link are set.
				file = await CreateFileModelFromFormDictionaryAsync(formDictionary, new Guid(uploadIdStr));

				logUploadCompleted(file, user);

				return file;
			}

			// Not last content segment.
			return null;
		}

		// One-shot upload.
		var uploadId = Guid.NewGuid();
		// The stream is disposed when the block ends, including when validation throws after the
		// data has been written.
		using (Stream blobStream = await BlobStorage.OpenWriteAsync(CommonBlobStorageFolders.Uploads.TransformEnum<CommonBlobStorageFolders, TBlobStorageFolders>(), uploadId))
		{
			var formDictionary = await FileStreamingHelper.StreamFileAsync(request, blobStream);
			var file = await CreateFileModelFromFormDictionaryAsync(formDictionary, uploadId);

			logUploadCompleted(file, user);

			return file;
		}
	}

	private void logUploadCompleted(FileModel file, string? user)
	{
		logger.LogInformation(EventIds.UploadCompleted, "File uploaded by {User}: {FileName} {ContentType} {Id}",
			user, file.Name, file.ContentType, file.Id);
	}

	private FileModel createFileModelFromFormDictionary(IDictionary<string, string> formDictionary)
	{
		// A missing name leaves Name null, which skips the extension check.
		formDictionary.TryGetValue(NameParameter, out var name);
		formDictionary.TryGetValue("contentType", out var contentType);

		FileModel file = new()
		{
			Name = name,
			ContentType = !string.IsNullOrEmpty(contentType) ? contentType : "application/octet-stream",
		};

		return file;
	}

	protected virtual void ValidateFileModel(FileModel model)
	{
		Dictionary<string, List<string>> errors = [];

		// Errors are collected per field, so one response can report both problems.
		if (!MimeTypeService.IsAllowed(model.ContentType))
			errors.Add("contentType", [$"The content-type '{model.ContentType}' is not allowed"]);

		if (!string.IsNullOrEmpty(model.Name) && !MimeTypeService.IsFilenameExtensionValid(model.ContentType, model.Name))
			errors.Add(NameParameter, [$"The extension '{Path.GetExtension(model.Name)}' is not valid for content-type '{model.ContentType}'"]);

		if (errors.Count > 0)
			throw new ModelValidationException(errors);
	}

	protected virtual Task<FileModel> CreateFileModelFromFormDictionaryAsync(IDictionary<string, string> formDictionary, Guid uploadId)
	{
		var file = createFileModelFromFormDictionary(formDictionary);
		ValidateFileModel(file);

		file.Id = uploadId;
		// The download link points at the upload id and carries the content type as a query value.
		file.Location = AccessTicketProvider.GetDownloadLink($"/api/uploads/{uploadId}", QueryString.Create("contentType", file.ContentType));
		// Returns an already completed task, so overrides may do real asynchronous work.
		return Task.FromResult(file);
	}
}
