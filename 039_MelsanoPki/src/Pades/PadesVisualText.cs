using System;
using System.Text;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Text settings for the newer representation; GetFormattedText builds the lines that are
	/// drawn.
	/// </summary>
	public class PadesVisualText {

		#region Properties

		/// <summary>
		/// Gets or sets the time zone of the signing time to be displayed.
		/// </summary>
		public TimeZoneInfo SigningTimeZoneInfo { get; set; }

		/// <summary>
		/// Gets or sets the time zone offset of the signing time to be displayed.
		/// </summary>
		public TimeSpan? SigningTimeOffset { get; set; }

		/// <summary>
		/// Gets or sets the format of the signing time to be displayed. Optional property.
		/// </summary>
		public string SigningTimeFormat { get; set; }

		/// <summary>
		/// Gets or sets the format provider of the signing time to be displayed.
		/// Optional property.
		/// </summary>
		public IFormatProvider SigningTimeFormatProvider { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to display the signing time.
		/// </summary>
		public bool IncludeSigningTime { get; set; } = false;

		/// <summary>
		/// Gets or sets how the text is aligned horizontally. Default: Left.
		/// </summary>
		public PadesTextHorizontalAlign HorizontalAlign { get; set; } = PadesTextHorizontalAlign.Left;

		/// <summary>
		/// Gets or sets how the text is aligned vertically. Default: Top.
		/// </summary>
		public PadesVerticalAlign VerticalAlign { get; set; } = PadesVerticalAlign.Top;

		/// <summary>
		/// Gets or sets the font size in points. This can be null, in which the largest font size that
		/// fits the bounds will be used.
		/// </summary>
		public double? FontSize { get; set; }

		/// <summary>
		/// Gets or sets the line spacing in points. This can be null, in which the an automatic line
		/// spacing that fits the bounds will be computed.
		/// </summary>
		public double? LineSpacing { get; set; }

		/// <summary>
		/// Gets or sets the color of the text. Default color is black.
		/// </summary>
		public System.Drawing.Color FontColor { get; set; } = System.Drawing.Color.Black;


		/// <summary>
		/// Gets or sets the optional text to be displayed
		/// </summary>
		public string CustomText { get; set; }

		/// <summary>
		/// Gets or sets the optional signer name to be displayed (e.g. commonName). It is preceded by a "Digitally signed by" message.
		/// </summary>
		public string SignerName { get; set; }

		/// <summary>
		/// Gets or sets the optional location to be displayed
		/// </summary>
		public string Location { get; set; }

		/// <summary>
		/// Gets or sets the optional signer role to be displayed. It is preceded by a "Role:" message.
		/// </summary>
		public string Role { get; set; }

		/// <summary>
		/// Gets or sets the optional signer national ID to be displayed. It will be formatted based on Brazilian
		/// national ID numbering rules (Cadastro de Pessoas Físicas and Cadastro Nacional de Pessoas Jurídicas) 
		/// and preceded by an "ICP-Brasil:" message.
		/// </summary>
		public string NationalId { get; set; }

		/// <summary>
		/// Gets or sets the optional signature reason to be displayed. It is preceded by a "Reason:" message.
		/// </summary>
		public string Reason { get; set; }

		/// <summary>
		/// <para>
		/// Gets or sets the text to be displayed at the end of the signature text. This can be used by the developer
		/// to include more information of specific interest for the integrated application. Optional.
		/// </para>
		/// <para>
		/// The text set in this property is always added as-is after everything else has been added in the signature text.
		/// No additional keyword, such as "Suffix:" or "Sufixo:", is added.
		/// </para>
		/// </summary>
		public string Suffix { get; set; }

		/// <summary>
		/// Gets or sets the visual container of this signature's text. If the size of <c>Text</c>
		/// does not fit the container, an exception will be raised.
		/// </summary>
		/// <remarks>
		/// The position of the container is relative to its "parent". If it is contained by a
		/// <c>PadesVisualContainer</c> in <c>PadesVisualRepresentation2.Image</c>, this container's
		/// position is relative to that container. Otherwise, the container's position is relative
		/// to the signature rectangle.
		/// </remarks>
		public PadesVisualRectangle Container { get; set; }

		#endregion

		/// <summary>
		/// Same line order as the obsolete class, with Suffix appended last and added as-is.
		/// </summary>
		public string GetFormattedText(DateTimeOffset? signingTime) {
			var builder = new StringBuilder();
			if (!String.IsNullOrEmpty(this.CustomText)) {
				builder.AppendLine(this.CustomText);
			}
			if (!String.IsNullOrEmpty(this.SignerName)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.DigitallySignedBy, this.SignerName));
			}
			if (!String.IsNullOrEmpty(this.NationalId)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.NationalId, this.NationalId));
			}
			if (!String.IsNullOrEmpty(Role)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Role, this.Role));
			}
			if (!String.IsNullOrEmpty(this.Reason)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Reason, this.Reason));
			}
			if (!String.IsNullOrEmpty(this.Location)) {
				builder.AppendLine(Language.GetString(PadesMessageKeys.Location, this.Location));
			}
			if (this.IncludeSigningTime && signingTime != null) {
				DateTimeOffset adjustedSigningTime;
				// The time zone takes precedence over the fixed offset; when neither is set the
				// time keeps its own offset.
				if (this.SigningTimeZoneInfo != null) {
					adjustedSigningTime = TimeZoneInfo.ConvertTime(
						signingTime.Value, this.SigningTimeZoneInfo);
				} else if (this.SigningTimeOffset != null) {
					adjustedSigningTime = signingTime.Value.ToOffset(this.SigningTimeOffset.Value);
				} else {
					adjustedSigningTime = signingTime.Value;
				}
				// A null format or provider falls back to the default DateTimeOffset formatting
				// and the current culture.
				String dateString = adjustedSigningTime.ToString(
					this.SigningTimeFormat, this.SigningTimeFormatProvider);
				builder.AppendLine(Language.GetString(PadesMessageKeys.Date, dateString));
			}
			// Suffix is added even when every other field is empty.
			if (!String.IsNullOrEmpty(Suffix)) {
				builder.AppendLine(this.Suffix);
			}
			return builder.ToString();
		}
	}
}
