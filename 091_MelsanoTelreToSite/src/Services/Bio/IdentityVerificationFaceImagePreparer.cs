using Melsano.TelreTo.Api;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BadImageForDatavalidException : Exception
{
	public BadImageForDatavalidException(string message) : base(message)
	{
	}
}

public static class IdentityVerificationFaceImagePreparer
{
	private const int MinSize = 250;
	private const int MaxSize = 750;
	private const int MaxBytes = 3 * 1024 * 1024;
	private const float MaxBytesSafeRatio = 0.95f;
	private const int ExpectedMaxBytes = (int)(MaxBytes * MaxBytesSafeRatio);

	/// <summary>
	/// Returns the image unchanged, with no size or format checks.
	/// </summary>
	public static BlobModel PrepareForFortFaceFaceValidation(BlobModel faceImage)
	{
		return faceImage;
	}

	public static BlobModel PrepareForDatavalidFaceValidationV3(BlobModel faceImage)
	{
		var bytes = faceImage.Content;
		if (bytes == null || bytes.Length == 0)
		{
			throw new BadImageForDatavalidException("Empty image provided");
		}

		using var image = SixLabors.ImageSharp.Image.Load(bytes);
		var width = image.Width;
		var height = image.Height;
		var minSide = Math.Min(width, height);

		// if image size is too small our strategy won't work, and compressing more won't scale the image back up.
		if (minSide < MinSize)
		{
			throw new BadImageForDatavalidException($"Image side too small ({minSide}px < {MinSize}px).");
		}

		// Images already under 95% of 3 MiB, about 2.85 MiB, are passed on as they are, in their
		// own format.
		if (bytes.Length <= ExpectedMaxBytes)
		{
			return faceImage;
		}

		if (width > MaxSize || height > MaxSize)
		{
			// Scales the longer side down to 750 px and keeps the aspect ratio. For example,
			// 3000x2000 becomes 750x500.
			var ratioWidth = 750d / width;
			var ratioHeight = 750d / height;
			var ratio = Math.Min(ratioWidth, ratioHeight);

			int newWidth = (int)Math.Round(width * ratio);
			int newHeight = (int)Math.Round(height * ratio);

			image.Mutate(x => x.Resize(newWidth, newHeight));
		}

		// jpeg quality 90 produces images around 300k or less per 1 megapixel, leaving large margin for 3M limit.
		var jpegEncoder = new JpegEncoder
		{
			// docs from jpegenoder.quality: The quality of the output image. Between 1 and 100 where 100 is the best.
			Quality = 90,
		};

		using var memoryStream = new MemoryStream();
		// Smaller images that were only over the byte limit are still re-encoded as JPEG, without
		// being resized.
		image.Save(memoryStream, jpegEncoder);

		return new BlobModel
		{
			Content = memoryStream.ToArray(),
			ContentType = "image/jpeg",
		};
	}
}
