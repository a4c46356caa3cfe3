/*
 * Converts a signature's placed rectangle, held in absolute iTextSharp page coordinates, into
 * distances relative to its page, in PDF points or centimeters. The constructor stores the page
 * rectangle and the visual rectangle. Both GetSignatureRectangle overloads read them; the shorter
 * one passes a null page optimization, so the centimeter factor is estimated from the page shape.
 */
using System;
using iTextSharp.text;

namespace Melsano.Pki.Pades {
	public class PadesVisualRepresentationInfo {

		private readonly Rectangle visualRepresentationRectangle;
		private readonly Rectangle pageRectangle;

		internal PadesVisualRepresentationInfo(Rectangle pageRectangle,
				Rectangle visualRepresentationRectangle) {
			this.pageRectangle = pageRectangle;
			this.visualRepresentationRectangle = visualRepresentationRectangle;
		}

		public int PageNumber { get; internal set; }

		/// <summary>
		/// Gets the coordinates of the visual representation's rectangle relative to its page.
		/// </summary>
		public PadesVisualRectangle GetSignatureRectangle(PadesMeasurementUnits measurementUnits) {
			return this.GetSignatureRectangle(measurementUnits, null);
		}

		/// <summary>
		/// Gets the coordinates of the visual representation's rectangle relative to its page.
		/// </summary>
		public PadesVisualRectangle GetSignatureRectangle(PadesMeasurementUnits measurementUnits,
				PadesPageOptimization pageOptimization) {
			// Null means points. Centimeters take a factor from PdfRectangleUtil, and any other
			// unit throws before anything else is computed.
			double? pointsPerCmFactor =
				measurementUnits == PadesMeasurementUnits.PdfPoints
				? null
				: measurementUnits == PadesMeasurementUnits.Centimeters
				? PdfRectangleUtil.ComputePointsPerCmFactor(
					this.pageRectangle, pageOptimization)
				: throw new ArgumentException(
					$"Unknown measurement unit {measurementUnits}",
					nameof(measurementUnits));

			float visualRepLeft = this.visualRepresentationRectangle.Left - this.pageRectangle.Left;
			float visualRepBottom = this.visualRepresentationRectangle.Bottom - this.pageRectangle.Bottom;
			// Right and Top are measured inward from the page's right and top edges. For example,
			// page 0,0,595,842 and rectangle 100,50,300,150 give Left 100, Bottom 50, Right 295,
			// Top 692, Width 200 and Height 100.
			float visualRepRight = this.pageRectangle.Width -
				(this.visualRepresentationRectangle.Right - this.pageRectangle.Left);
			float visualRepTop = this.pageRectangle.Height -
				(this.visualRepresentationRectangle.Top - this.pageRectangle.Bottom);

			float visualRepWidth = this.visualRepresentationRectangle.Width;
			float visualRepHeight = this.visualRepresentationRectangle.Height;

			// Did user want points?
			if (pointsPerCmFactor == null) {
				return new PadesVisualRectangle {
					Bottom = visualRepBottom,
					Height = visualRepHeight,
					Left = visualRepLeft,
					Right = visualRepRight,
					Top = visualRepTop,
					Width = visualRepWidth,
				};
			}

			// Convert points to centimeters
			return new PadesVisualRectangle {
				Bottom = round(visualRepBottom / pointsPerCmFactor.Value),
				Height = round(visualRepHeight / pointsPerCmFactor.Value),
				Left = round(visualRepLeft / pointsPerCmFactor.Value),
				Right = round(visualRepRight / pointsPerCmFactor.Value),
				Top = round(visualRepTop / pointsPerCmFactor.Value),
				Width = round(visualRepWidth / pointsPerCmFactor.Value),
			};
		}

		/// <summary>
		/// Keeps three decimals. Math.Round with no mode rounds midpoints to even.
		/// </summary>
		private double round(double value) {
			return Math.Round(value, 3);
		}
	}
}
