using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Represents a BioSubjectFaceImage entity, and its corresponding image data
/// </summary>
public record BioSubjectFaceImageAndBlob(BioSubjectFaceImage Entity, Api.BlobModel Blob);
