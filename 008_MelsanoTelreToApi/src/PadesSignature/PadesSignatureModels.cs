/*
 * Shapes for PAdES results and for the look of a PDF signature. A PadesSignerModel is a CAdES
 * signer with PDF facts added: field name, document-timestamp flag and LTV flag. The visual models
 * nest rectangle, size, image and text options. PdfMarkModel describes marks drawn onto pages from
 * text, image or QR code elements. The enums set units, paper sizes, alignment, fill directions
 * and page choices.
 */
using Melsano.TelreTo.Api.CadesSignature;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.PadesSignature {

	public class PadesSignatureModel {
		public List<PadesSignerModel> Signers { get; set; }
	}

	/// <summary>
	/// Inherits every CadesSignerModel field, so code that reads CAdES signers can read these too.
	/// </summary>
	public class PadesSignerModel : CadesSignerModel {
		public bool IsDocumentTimestamp { get; set; }
		public string SignatureFieldName { get; set; }
		public bool HasLtv { get; set; }
	}

	/// <summary>
	/// Text, image and position each nest their own options.
	/// </summary>
	public class PadesVisualRepresentationModel {
		public PadesVisualTextModel Text { get; set; }
		public PadesVisualImageModel Image { get; set; }
		public PadesVisualPositioningModel Position { get; set; }
	}

	public class PadesVisualTextModel {
		public double? FontSize { get; set; }
		public string Text { get; set; }
		public bool IncludeSigningTime { get; set; }
		public PadesVisualRectangleModel Container { get; set; }
		public PadesTextHorizontalAlign? HorizontalAlign { get; set; }
	}

	public class PadesVisualImageModel {
		public ResourceContentOrReference Resource { get; set; }
		public int? Opacity { get; set; }
		public PadesHorizontalAlign? HorizontalAlign { get; set; }
		public PadesVerticalAlign? VerticalAlign { get; set; }
	}

	/// <summary>
	/// Carries an image either as a Url reference or as inline Content bytes, with MimeType
	/// describing it.
	/// </summary>
	public class ResourceContentOrReference {
		public string Url { get; set; }
		public byte[] Content { get; set; }
		public string MimeType { get; set; }
	}

	/// <summary>
	/// Auto and Manual are alternative placements. Auto lays rectangles of SignatureRectangleSize
	/// inside Container, spaced by RowSpacing in the given directions; Manual gives one fixed
	/// rectangle.
	/// </summary>
	public class PadesVisualPositioningModel {
		public int PageNumber { get; set; }
		public PadesMeasurementUnits? MeasurementUnits { get; set; }
		public PadesPageOptimizationModel PageOptimization { get; set; }
		public PadesVisualAutoPositioningModel Auto { get; set; }
		public PadesVisualRectangleModel Manual { get; set; }
	}

	public class PadesVisualAutoPositioningModel {
		public PadesVisualRectangleModel Container { get; set; }
		public PadesSizeModel SignatureRectangleSize { get; set; }
		public double RowSpacing { get; set; }
		public AutoPositioningHorizontalDirections HorizontalDirection { get; set; }
		public AutoPositioningVerticalDirections VerticalDirection { get; set; }
	}

	/// <summary>
	/// All six are nullable, so a rectangle can be pinned by edges or by size, for example Left and
	/// Width with Right unset.
	/// </summary>
	public class PadesVisualRectangleModel {
		public double? Left { get; set; }
		public double? Top { get; set; }
		public double? Right { get; set; }
		public double? Bottom { get; set; }
		public double? Width { get; set; }
		public double? Height { get; set; }
	}

	public class PadesSizeModel {
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public class PadesPageOptimizationModel {
		public PaperSizes? PaperSize { get; set; }
		public PadesSizeModel CustomPaperSize { get; set; }
		/// <summary>
		/// Not nullable, so an omitted value is Auto (0).
		/// </summary>
		public PageOrientations PageOrientation { get; set; }
	}

	public class PdfMarkModel {
		public PadesVisualRectangleModel Container { get; set; }
		public ColorModel BackgroundColor { get; set; }
		public double BorderWidth { get; set; }
		public ColorModel BorderColor { get; set; }
		public PdfMarkPageOptions? PageOption { get; set; }
		public int? PageOptionNumber { get; set; }
		public List<PdfMarkElementModel> Elements { get; set; }
	}

	public class PdfMarkElementModel {
		public PdfMarkElementType ElementType { get; set; }
		public PadesVisualRectangleModel RelativeContainer { get; set; }
		public int Rotation { get; set; }
		public List<PdfTextSectionModel> TextSections { get; set; }
		public PdfMarkImageModel Image { get; set; }
		public string QRCodeData { get; set; }
		public bool? QRCodeDrawQuietZones { get; set; }
		public PadesHorizontalAlign? Align { get; set; }
		public PadesVerticalAlign? VerticalAlign { get; set; }
		public double? Opacity { get; set; }
	}

	public class PdfMarkImageModel {
		public double? Opacity { get; set; }
		public ResourceContentOrReference Resource { get; set; }
	}

	public class PdfTextSectionModel {
		public PdfTextStyle Style { get; set; }
		public string Text { get; set; }
		public ColorModel Color { get; set; }
		public double? FontSize { get; set; }
	}

	/// <summary>
	/// Red, Green and Blue are 0..255; Alpha is a percentage (0..100), 100 when left unset.
	/// </summary>
	public class ColorModel {
		public int Red { get; set; }
		public int Green { get; set; }
		public int Blue { get; set; }
		public double? Alpha { get; set; }
	}

	// The enums below keep the member names of the PKI library's enums: the site converts them by name.

	public enum PadesMeasurementUnits { Centimeters = 1, PdfPoints = 2 }

	/// <summary>
	/// Custom is 0 and pairs with CustomPaperSize in PadesPageOptimizationModel.
	/// </summary>
	public enum PaperSizes { Custom = 0, A0 = 1, A1 = 2, A2 = 3, A3 = 4, A4 = 5, A5 = 6, A6 = 7, A7 = 8, A8 = 9, Letter = 10, Legal = 11, Ledger = 12 }

	public enum PageOrientations { Auto = 0, Portrait = 1, Landscape = 2 }

	public enum PadesHorizontalAlign { Left = 1, Center = 2, Right = 3 }

	/// <summary>
	/// Center is 3 here but 2 in PadesHorizontalAlign, and Right is 2 here but 3 there. Casting one
	/// enum to the other by number therefore swaps Center and Right.
	/// </summary>
	public enum PadesTextHorizontalAlign { Left = 1, Right = 2, Center = 3 }

	public enum PadesVerticalAlign { Top = 1, Center = 2, Bottom = 3 }

	/// <summary>
	/// No explicit values, so LeftToRight and TopDown are 0. These are the defaults of the
	/// non-nullable direction fields in PadesVisualAutoPositioningModel.
	/// </summary>
	public enum AutoPositioningHorizontalDirections { LeftToRight, RightToLeft }

	public enum AutoPositioningVerticalDirections { TopDown, BottomUp }

	/// <summary>
	/// Values are distinct bits, so styles combine with |; for example, Bold | Underline = 5.
	/// </summary>
	public enum PdfTextStyle { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

	/// <summary>
	/// AllPages is 0; PageOptionNumber accompanies the single-page options.
	/// </summary>
	public enum PdfMarkPageOptions { AllPages = 0, SinglePage = 1, SinglePageFromEnd = 2, NewPage = 3 }

	public enum PdfMarkElementType { Text = 1, Image = 2, QRCode = 3 }

	/// <summary>
	/// NotCertified is 0, while the request's CertificationLevel is nullable, so null stays
	/// distinguishable from NotCertified.
	/// </summary>
	public enum PadesCertificationLevel { NotCertified = 0, CertifiedFormFilling = 1, CertifiedFormFillingAndAnnotations = 2, CertifiedNoChangesAllowed = 3 }
}
