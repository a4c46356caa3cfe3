#pragma warning disable 1591

using System;
using Melsano.Pki.Pdf;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Explicit Unknown is zero, and later members follow in order, so inserting one shifts every
	/// value after it.
	/// </summary>
	public enum PdfAnnotationTypes {
		// Types currently visible according to:
		// http://partners.adobe.com/public/developer/en/pdf/PDFReference17.pdf
		// Apparently, only the ones marked with 'Mac' and 'Win' are visible
		// in Adobe Reader.

		// Type Unknown is used in the API only (i.e. an attempt to
		// retrieve the type of an unrecognized annotation dictionary).
		Unknown = 0,
		None, // default in Adobe Reader for Mac
		Text, // Mac, Win, displays a comment icon
		Link, // Mac, Win
		FreeText, // Mac, Win
		Line, // Mac, Win
		Square, // Mac, Win
		Circle, // Mac, Win
		Polygon, // Mac, Win
		PolyLine, // Mac, Win
		Highlight, // Mac, Win
		Underline, // Mac, Win
		Squiggly, // Mac, Win
		StrikeOut, // Mac, Win
		Stamp, // Mac, Win displays the typed string
		Caret, // Mac, Win
		Ink, // Mac, Win
		Popup, // Invisible
		FileAttachment, // Mac, Win
		Sound, // Mac, Win, not visible if filter synchronous is true
		Movie, // Mac, Win, not visible if filter synchronous is true
		/// <summary>
		/// Used for signature fields, which is why placeholder behaviour matters here.
		/// </summary>
		Widget, // Mac, Win visible only if Action is set to some object or
				// URL, otherwise it is a placeholder for a signature
		Screen, // Mac, Win
		PrinterMark, // Mac, Win
		TrapNet, // Mac, Win
		Watermark, // Mac, Win
		A3D, // Mac, Win
		Redact // Mac, Win
	}

	/// <summary>
	/// We deal with PDF versions as enumerations to prevent versions "0.x", "1.x"
	/// and "2.x" from appearing in the public API.
	/// </summary>
	internal enum PdfBaseVersions {
		/// <summary>
		/// Values start at one and rise with the version, so versions can be compared by value.
		/// </summary>
		V12 = 1,
		V13 = 2,
		V14 = 3,
		V15 = 4,
		V16 = 5,
		V17 = 6,
	}
}
