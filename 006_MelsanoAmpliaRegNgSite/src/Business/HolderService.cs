/*
 * Manages files attached to holders: streaming them back from blob storage, adding uploaded files
 * or a revocation request letter, replacing a photo and removing files. Each added file gets a new
 * COMB id that names both its blob in the HolderFiles folder and its HolderFile row. Blob writes
 * happen at once, while rows are only added to or removed from the shared AppDbContext, so saving
 * is left to the caller. Removals do not touch blob storage; ReplaceHolderPhotoAsync and
 * RemovePreValidationDocumentsAsync return the ids of the removed rows.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Commons.BlobStorage;
using Melsano.Abstractions;
using Microsoft.Extensions.Options;
using RT.Comb;
using static Melsano.Commons.BlobStorage.BlobStorageExtensions;

namespace Melsano.AmpliaRegNg.Site.Business;

public class HolderService
{
	private readonly HolderRepository holderRepository;
	private readonly BlobStorage blobStorage;
	private readonly AppDbContext dbContext;
	private readonly ICombProvider combProvider;
	private readonly IOptions<FileNames> fileNames;
	private readonly IOptions<OrderConfig> orderConfig;
	private readonly IFlavourService flavourService;
	private readonly ITimeProvider timeProvider;


	public HolderService(HolderRepository holderRepository, BlobStorage blobStorage, AppDbContext dbContext, ICombProvider combProvider, IOptions<FileNames> fileNames, IOptions<OrderConfig> orderConfig, IFlavourService flavourService, ITimeProvider timeProvider)
	{
		this.holderRepository = holderRepository;
		this.blobStorage = blobStorage;
		this.dbContext = dbContext;
		this.combProvider = combProvider;
		this.fileNames = fileNames;
		this.orderConfig = orderConfig;
		this.flavourService = flavourService;
		this.timeProvider = timeProvider;
	}

	public async Task<(Stream stream, string fileName, string mimeType)> GetHolderFileAsync(Guid holderId, Guid fileId)
	{
		var holderFile = await holderRepository.SelectFileAsync(holderId, fileId);
		// The blob name is the HolderFile id, matching how the add methods store content.
		var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.HolderFiles, holderFile.Id);

		return (stream, holderFile.FileName, holderFile.MimeType);
	}

	public async Task AddRevocationRequestLetterAsync(byte[] revocationRequestLetter, Order order)
	{
		var id = combProvider.Create();

		dbContext.HolderFiles.Add(
			new HolderFile
			{
				Id = id,
				HolderId = order.HolderId,
				FileName = fileNames.Value.RevocationRequestLetter,
				MimeType = "application/pdf",
				Type = HolderFileTypes.RevocationRequestLetter.ToString(),
				CreationDate = timeProvider.Now
			}
		);

		// The blob is written immediately, while the row stays pending until the caller saves the
		// context.
		await blobStorage.PutAsync(BlobStorageFolders.HolderFiles, id, revocationRequestLetter);
	}
	
	public async Task<HolderFile> AddHolderFileAsync(Holder holder, UploadHolderFileRequest fileToAdd)
	{
		var holderFiles = await AddHolderFilesAsync(holder, [fileToAdd]);
		// Delegates to the batch method with a one-element list; First returns that single entry.
		return holderFiles.First();
	}

	public async Task<List<HolderFile>> AddHolderFilesAsync(Holder holder, List<UploadHolderFileRequest> filesToAdd)
	{
		var holderFiles = new List<HolderFile>();
		foreach (var file in filesToAdd)
		{
			var id = combProvider.Create();

			// Copying from Uploads under a fresh id leaves the uploaded blob in place and gives
			// the holder file its own blob.
			await blobStorage.CopyAsync(
				BlobStorageFolders.Uploads, file.StorageId,
				BlobStorageFolders.HolderFiles, id
			);

			var holderFile = new HolderFile
			{
				Id = id,
				HolderId = holder.Id,
				FileName = file.FileName,
				MimeType = file.MimeType,
				Type = file.Type,
				Subtype = file.Subtype,
				DocumentPart = file.DocumentPart,
				CreationDate = timeProvider.Now
			};

			// Geolocation is set only when supplied; otherwise the property keeps its default.
			if (file.Geolocation != null)
			{
				holderFile.Geolocation = new Geolocation
				{
					Latitude = file.Geolocation.Latitude,
					Longitude = file.Geolocation.Longitude,
					Accuracy = file.Geolocation.Accuracy
				};
			}
			
			holderFiles.Add(holderFile);
		}
		
		// Rows are staged only after every copy succeeds; if a copy throws partway, earlier blobs
		// are already copied but no rows are staged.
		dbContext.HolderFiles.AddRange(holderFiles);
		
		return holderFiles;
	}

	public async Task<Guid?> ReplaceHolderPhotoAsync(Holder holder, string orderNumber, UploadHolderFileRequest newPhoto)
	{
		// The current photo is found by order number, not by holder, and its removal is staged
		// before the new photo is added.
		var currentPhoto = await holderRepository.SelectPhotoByOrderNumberAsync(orderNumber);
		if (currentPhoto != null)
		{
			RemoveHolderFile(currentPhoto);
		}

		if (newPhoto != null)
		{
			await AddHolderFileAsync(holder, newPhoto);
		}

		// A null newPhoto only removes the current photo; null is returned when there was no photo
		// to remove.
		return currentPhoto?.Id;
	}

	public async Task<List<Guid>> RemovePreValidationDocumentsAsync(Holder holder)
	{
		var documents = await holderRepository.SelectPreValidationDocumentsAsync(holder.Id);
		foreach (var document in documents)
		{
			dbContext.Remove(document);
		}

		// Returns the removed ids so the caller can act on them; the list is empty when there were
		// no documents.
		return documents.ConvertAll(d => d.Id);
	}

	public void RemoveHolderFile(HolderFile holderFile)
	{
		// Wraps the file in single-item lists with no type restriction, so the lookup always finds
		// it.
		RemoveHolderFiles([holderFile], [holderFile.Id]);
	}

	public void RemoveHolderFiles(List<HolderFile> files, List<Guid> filesToRemove,
		List<string> allowedFileTypes = null)
	{
		// Each requested id must exist in files and, when allowedFileTypes is given, have an
		// allowed type; otherwise an ApiException is thrown, with earlier files already staged for
		// removal.
		foreach (var fileId in filesToRemove)
		{
			var holderFile = files.FirstOrDefault(d => d.Id == fileId);
			if (holderFile == null)
			{
				throw new ApiException(ErrorCodes.GenericBadRequest, $"File '{fileId}' not found to be deleted");
			}

			var fileToRemove = holderFile;
			if (allowedFileTypes != null && !allowedFileTypes.Contains(fileToRemove.Type))
			{
				throw new ApiException(ErrorCodes.HolderFileNotAllowedToBeDeleted, $"File '{fileToRemove.Id}' cannot be deleted");
			}

			dbContext.Remove(fileToRemove);
			// Removing from the caller's list means that a repeated id in filesToRemove is not
			// found the second time and throws.
			files.Remove(fileToRemove);
		}
	}

}
