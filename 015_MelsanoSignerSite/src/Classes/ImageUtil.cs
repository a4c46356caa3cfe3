using SixLabors.Fonts;
using SixLabors.ImageSharp;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Image helpers on SixLabors.ImageSharp: size, decoded image with its MIME type, a text line's box. Written from their callers.
/// </summary>
public static class ImageUtil
{
	/// <summary>
	/// Width and height in pixels of an encoded image (read from its header).
	/// </summary>
	public static (int width, int height) GetDimensions(byte[] content)
	{
		var info = Image.Identify(content);
		return (info.Width, info.Height);
	}

	/// <summary>
	/// The decoded image (the caller disposes it) and the MIME type of its format.
	/// </summary>
	public static (Image image, string mimeType) GetImageInfoAndMimeType(byte[] content)
	{
		var image = Image.Load(content, out var format);
		return (image, format.DefaultMimeType);
	}

	/// <summary>
	/// The box the text takes on one line with these options.
	/// </summary>
	public static FontRectangle MeasureTextLineBox(string content, TextOptions options)
		=> TextMeasurer.MeasureSize(content, options);
}
