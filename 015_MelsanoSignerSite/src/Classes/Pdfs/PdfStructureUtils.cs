using iTextSharp.text.pdf;
using Melsano.Signer.Site.Services.WorkingFiles;

namespace Melsano.Signer.Site.Classes.Pdfs;

/// <summary>
/// Structural helpers on PDFs: page numbers counted from the end, script removal, page count and size. Written from their callers.
/// </summary>
public static class PdfStructureUtils
{
	/// <summary>
	/// A negative page number counts from the end (-1 is the last page); a positive one is kept; no page stays none.
	/// </summary>
	public static int? ResolvePageNumber(this int? pageNumber, int numberOfPages)
		=> pageNumber < 0 ? numberOfPages + 1 + pageNumber : pageNumber;

	/// <summary>
	/// Writes the PDF without its scripts: the document-level JavaScript names, an open action or additional
	/// actions of the catalog and of the pages that run JavaScript.
	/// </summary>
	public static void RemoveJs(WorkingFile input, Stream output)
	{
		var reader = PdfReaders.Open(input);
		try
		{
			var catalog = reader.Catalog;
			var names = catalog.GetAsDict(PdfName.Names);
			names?.Remove(PdfName.Javascript);
			if (isJavaScript(PdfReader.GetPdfObject(catalog.Get(PdfName.Openaction))))
			{
				catalog.Remove(PdfName.Openaction);
			}
			catalog.Remove(PdfName.Aa);
			for (var i = 1; i <= reader.NumberOfPages; i++)
			{
				reader.GetPageN(i).Remove(PdfName.Aa);
			}
			var stamper = new PdfStamper(reader, output);
			stamper.Writer.CloseStream = false;
			stamper.Close();
		}
		finally
		{
			reader.Close();
		}
	}

	/// <summary>
	/// Whether the content opens as a PDF.
	/// </summary>
	public static bool IsPdf(byte[] content)
	{
		try
		{
			var reader = new PdfReader(content);
			reader.Close();
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static int GetPageCount(byte[] pdf)
	{
		var reader = new PdfReader(pdf);
		try
		{
			return reader.NumberOfPages;
		}
		finally
		{
			reader.Close();
		}
	}

	/// <summary>
	/// The width and height of the page (1-based), in points.
	/// </summary>
	public static (float, float) GetPageSize(byte[] pdf, int pageNumber)
	{
		var reader = new PdfReader(pdf);
		try
		{
			var size = reader.GetPageSize(pageNumber);
			return (size.Width, size.Height);
		}
		finally
		{
			reader.Close();
		}
	}

	private static bool isJavaScript(PdfObject action)
		=> action is PdfDictionary dict && PdfName.Javascript.Equals(dict.GetAsName(PdfName.S));
}
