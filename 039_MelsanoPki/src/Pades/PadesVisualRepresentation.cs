using System;
using System.Text;

namespace Melsano.Pki.Pades {
	/// <summary>Defines how to display signatures in a PDF document</summary>
	public class PadesVisualRepresentation {

		#region fields

		private string customText;

		private string signerName;

		private byte[] imageBytes;

		private PadesImageAlign imageAlign;

		private string location;

		private string role;

		private string nationalId;

		private string reason;

		private bool signingTime;

		private int footNotePageNumber;

		private PadesVisualPosition pagePosition;

		private PadesVisualStaticPosition staticPosition;

		private int bottomBorder;

		#endregion

		/// <summary>Initializes a new PdfVisualRepresentation</summary>
		/// <remarks>
		/// Deprecated: Use <see cref="PadesVisualSignature2"/> instead.
		/// </remarks>
		[Obsolete("Use PadesVisualSignature2 instead")]
		public PadesVisualRepresentation() {
			// Right alignment is the default that ToPadesVisualRepresentation2 maps to
			// PadesHorizontalAlign.Right when ImageBytes is set.
			this.ImageAlign = PadesImageAlign.Right;
			this.BottomBorder = 10;
			// FootNotePageNumber is only stored here; ToPadesVisualRepresentation2 never reads it,
			// so this default does not reach the converted representation.
			this.FootNotePageNumber = -2;
		}


		/// <summary>
		/// Gets or sets the image to be displayed (optional).
		/// </summary>
		public byte[] ImageBytes {
			get { return this.imageBytes; }
			set { this.imageBytes = value; }
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the specified image to be displayed in the footnote area.
		/// Default: Right. Optional parameter.
		/// </summary>
		public PadesImageAlign ImageAlign {
			get { return this.imageAlign; }
			set { this.imageAlign = value; }
		}

		/// <summary>
		/// Gets or sets the optional text to be displayed
		/// </summary>
		/// <remarks>If both CustomText and SignerName are informed, they will both be displayed, CustomText first and SignerName after</remarks>
		public string CustomText {
			get { return this.customText; }
			set { this.customText = value; }
		}

		/// <summary>
		/// Gets or sets the optional signer name to be displayed (e.g. commonName). It is preceded by a "Digitally signed by" message.
		/// </summary>
		public string SignerName {
			get { return this.signerName; }
			set { this.signerName = value; }
		}

		/// <summary>
		/// Gets or sets the optional location to be displayed
		/// </summary>
		public string Location {
			get { return this.location; }
			set { this.location = value; }
		}

		/// <summary>
		/// Gets or sets the optional signer role to be displayed. It is preceded by a "Role:" message.
		/// </summary>
		public string Role {
			get { return this.role; }
			set { this.role = value; }
		}

		/// <summary>
		/// Gets or sets the optional signer national ID to be displayed. It will be formatted based on Brazilian
		/// national ID numbering rules (Cadastro de Pessoas Físicas and Cadastro Nacional de Pessoas Jurídicas) 
		/// and preceded by an "ICP-Brasil:" message.
		/// </summary>
		public string NationalId {
			get { return this.nationalId; }
			set { this.nationalId = value; }
		}

		/// <summary>
		/// Gets or sets the optional signature reason to be displayed. It is preceded by a "Reason:" message.
		/// </summary>
		public string Reason {
			get { return this.reason; }
			set { this.reason = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to display the signing time.
		/// </summary>
		public bool SigningTime {
			get { return this.signingTime; }
			set { this.signingTime = value; }
		}

		/// <summary>
		/// Gets or sets the page number of the signature footnote.
		/// Only applicable when the footnote is automatically positioned.
		/// </summary>
		public int FootNotePageNumber {
			get { return this.footNotePageNumber; }
			set { this.footNotePageNumber = value; }
		}

		/// <summary>
		/// <para>
		/// Gets or sets in which page the signature footnote will be. Only applicable when the footnote is
		/// automatically positioned. The alternatives are: first in page; last in page; and a new page at the end.
		/// Default: last page.
		/// </para>
		/// <para>
		/// For new code, it is recommended to use <c>SetPosition(...)</c>.
		/// </para>
		/// </summary>
		public PadesVisualPosition PagePosition {
			get { return this.pagePosition; }
			private set { this.pagePosition = value; }
		}

		/// <summary>
		/// Sets in which page the signature footnote will be. Only applicable when the footnote is
		/// automatically positioned. The alternatives are: first in page; last in page; and a new page at the end.
		/// </summary>
		/// <param name="position">Position of the signature footnote in the page or document</param>
		public void SetPosition(PadesVisualPosition position) {
			// Has no effect while StaticPosition is non-null, because the conversion checks
			// StaticPosition first.
			this.PagePosition = position;
		}

		/// <summary>
		/// <para>
		/// Gets or sets the static size and position of the signature footnote. Applicable when the footnote is
		/// not automatically positioned.
		/// <strong>When this property is null, the footnote is automatically positioned</strong> using the
		/// <see cref="PagePosition"/> or <c>SetPosition(PadesVisualPosition)</c> properties. When the
		/// <see cref="PadesVisualRepresentation.StaticPosition"/> is not null, those properties have no effect.
		/// </para>
		/// <note type="implementnotes">
		/// Not a typo. It should be "footnote". Not "footer". It is "nota de rodapé" in portuguese.
		/// </note>
		/// </summary>
		public PadesVisualStaticPosition StaticPosition {
			get { return this.staticPosition; }
			private set { this.staticPosition = value; }
		}

		/// <summary>
		/// <para>Sets the static size and position of the signature footnote. Applicable when the footnote is
		/// not automatically positioned. <strong>When this property is null, the footnote is automatically
		/// positioned</strong> using the <see cref="PagePosition"/> or <c>SetPosition(PadesVisualPosition)</c>
		/// properties. When the <see cref="PadesVisualRepresentation.StaticPosition"/> is not null, those
		/// properties have no effect.</para>
		/// <note type="implementnotes">
		/// Not a typo. It should be "footnote". Not "footer". It is "nota de rodapé" in portuguese.
		/// </note>
		/// </summary>
		/// <param name="position">Size and position of the static signature footnote</param>
		public void SetPosition(PadesVisualStaticPosition position) {
			// Passing null switches back to automatic positioning driven by PagePosition.
			this.StaticPosition = position;
		}

		/// <summary>
		/// Gets or sets the size in pixels of the signature footnote's bottom border. Default: 10. Optional parameter.
		/// </summary>
		/// <note type="implementnotes">
		/// Not a typo. It should be "footnote". Not "footer". It is "nota de rodapé" in portuguese.
		/// </note>
		public int BottomBorder {
			get { return this.bottomBorder; }
			set { this.bottomBorder = value; }
		}

		/// <summary>
		/// <para>
		/// <strong>Internal use only.</strong>
		/// </para>
		/// </summary>
		public string GetFormattedText(DateTimeOffset? signingTime) {
			// Lines are added in a fixed order: custom text, signer name, national ID, role,
			// reason, location, date. Empty or null fields are skipped, so an empty representation
			// yields an empty string.
			StringBuilder builder = new StringBuilder();
			if (!String.IsNullOrEmpty(this.CustomText)) {
				builder.AppendLine(this.CustomText);
			}
			if (!String.IsNullOrEmpty(this.SignerName)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.DigitallySignedBy, this.SignerName));
			}
			if (!String.IsNullOrEmpty(this.NationalId)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.NationalId, this.NationalId));
			}
			if (!String.IsNullOrEmpty(this.Role)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Role, this.Role));
			}
			if (!String.IsNullOrEmpty(this.Reason)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Reason, this.Reason));
			}
			if (!String.IsNullOrEmpty(this.Location)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Location, this.Location));
			}
			// The date line needs both the SigningTime flag and a supplied time; with a null time
			// it is silently left out even when the flag is on.
			if (this.SigningTime && signingTime != null) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Date, signingTime));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Builds the newer representation from the obsolete settings. Static position wins over
		/// PagePosition; any PagePosition other than NewPage becomes a footnote.
		/// </summary>
		internal PadesVisualRepresentation2 ToPadesVisualRepresentation2() {
			var newVisualRepr = new PadesVisualRepresentation2();

			if (this.StaticPosition != null) {
				// The static rectangle is taken as given in PDF points, X and Y becoming left and
				// bottom, and no conversion is applied.
				newVisualRepr.Position = new PadesVisualManualPositioning {
					PageNumber = this.StaticPosition.PageNumber,
					SignatureRectangle = new PadesVisualRectangle {
						Left = this.StaticPosition.Rectangle.X,
						Bottom = this.StaticPosition.Rectangle.Y,
						Width = this.StaticPosition.Rectangle.Width,
						Height = this.StaticPosition.Rectangle.Height,
					},
					MeasurementUnits = PadesMeasurementUnits.PdfPoints,
				};
			} else if (this.PagePosition != PadesVisualPosition.NewPage) {
				// Footnote and LastPage map to a footnote on page -1 (the last page) with one row;
				// both values are passed through unchanged to GetFootnote.
				newVisualRepr.Position = PadesVisualAutoPositioning.GetFootnote(-1, 1);
			} else {
				newVisualRepr.Position = PadesVisualAutoPositioning.GetNewPage();
			}

			newVisualRepr.Text = new PadesVisualText {
				CustomText = this.CustomText,
				IncludeSigningTime = this.SigningTime,
				Location = this.Location,
				NationalId = this.NationalId,
				Reason = this.Reason,
				Role = this.Role,
				SignerName = this.SignerName,
			};
			// A null font size asks the renderer for the largest size that fits the bounds.
			newVisualRepr.Text.FontSize = null;

			// With no image bytes the image stays null, so ImageAlign has no effect.
			if (this.ImageBytes != null) {
				newVisualRepr.Image = new PadesVisualImage();
				newVisualRepr.Image.Content = this.ImageBytes;
				// An ImageAlign value outside the three cases leaves HorizontalAlign at its
				// default.
				switch (this.ImageAlign) {
					case PadesImageAlign.Center:
						newVisualRepr.Image.HorizontalAlign = PadesHorizontalAlign.Center;
						break;
					case PadesImageAlign.Left:
						newVisualRepr.Image.HorizontalAlign = PadesHorizontalAlign.Left;
						break;
					case PadesImageAlign.Right:
						newVisualRepr.Image.HorizontalAlign = PadesHorizontalAlign.Right;
						break;
				}
				// Images are always anchored to the bottom, whatever alignment was chosen.
				newVisualRepr.Image.VerticalAlign = PadesVerticalAlign.Bottom;
			}

			return newVisualRepr;
		}

	}
}
