using System;
using iTextSharp.text;

namespace Melsano.Pki.Pades {
	internal class PdfRectangleUtil {
		public PdfRectangleUtil() { }


		public static Rectangle CreateRelativeRectangle(PadesVisualRectangle padesRect, double pointsPerCmFactor,
				Rectangle parentRectangle) {
			return PdfRectangleUtil.CreateRelativeRectangle(
				padesRect, pointsPerCmFactor,
				parentRectangle.Left, parentRectangle.Bottom,
				parentRectangle.Width, parentRectangle.Height);
		}

		public static Rectangle CreateRelativeRectangle(
				PadesVisualRectangle padesRect,
				double pointsPerCmFactor,
				float parentWidth, float parentHeight) {
			return PdfRectangleUtil.CreateRelativeRectangle(
				padesRect, pointsPerCmFactor,
				0, 0, parentWidth, parentHeight);
		}

		/// <summary>
		/// Inputs are in cm multiplied by the factor to give points. Each axis needs either a size
		/// plus at most one edge, or both edges with no size. A size with no edge is centred.
		/// Example: width 10 with parent 100 gives x = 45.
		/// </summary>
		public static Rectangle CreateRelativeRectangle(
				PadesVisualRectangle padesRect, double pointsPerCmFactor,
				float offsetX, float offsetY,
				float parentWidth, float parentHeight) {
			double? left = padesRect.Left == null ? null : padesRect.Left * pointsPerCmFactor;
			double? right = padesRect.Right == null ? null : padesRect.Right * pointsPerCmFactor;
			double? top = padesRect.Top == null ? null : padesRect.Top * pointsPerCmFactor;
			double? bottom = padesRect.Bottom == null ? null : padesRect.Bottom * pointsPerCmFactor;
			double? width = padesRect.Width == null ? null : padesRect.Width * pointsPerCmFactor;
			double? height = padesRect.Height == null ? null : padesRect.Height * pointsPerCmFactor;

			double newX, newY, newWidth, newHeight;

			if (padesRect.Width != null) {
				if (padesRect.Left != null && padesRect.Right != null) {
					// Width together with both edges would conflict, so this is rejected instead
					// of picking one.
					throw new InvalidParameterException(
						"Signature container is over-specified with width and both left and right");
				}
				newWidth = width.Value;
				if (padesRect.Left != null) {
					newX = left.Value;
				} else if (right != null) {
					// Right is a margin from the parent's right edge. Example: parent 100, right
					// 5, width 20 gives x = 75.
					newX = parentWidth - (right.Value + width.Value);
				} else {
					newX = (parentWidth / 2) - (newWidth / 2);
				}
			} else {
				if (padesRect.Left == null || padesRect.Right == null) {
					throw new InvalidParameterException(
						"Signature container is missing width or left with right");
				}
				newX = left.Value;
				// With both margins given, the width is what remains. Example: parent 100, left
				// 10, right 15 gives width 75.
				newWidth = parentWidth - (left.Value + right.Value);
			}

			if (padesRect.Height != null) {
				if (padesRect.Top != null && padesRect.Bottom != null) {
					throw new InvalidParameterException(
						"Signature container is over-specified with height and both top and bottom");
				}
				newHeight = height.Value;
				if (padesRect.Bottom != null) {
					newY = bottom.Value;
				} else {
					if (padesRect.Top != null) {
						newY = parentHeight - (top.Value + height.Value);
					} else {
						newY = (parentHeight / 2) - (newHeight / 2);
					}
				}
			} else {
				if (padesRect.Top == null || padesRect.Bottom == null) {
					throw new InvalidParameterException(
						"Signature container is missing height or bottom with top");
				}
				newY = bottom.Value;
				// Top is a margin from the parent's top. Example: height 200, bottom 20, top 30
				// gives height 150.
				newHeight = parentHeight - (top.Value + bottom.Value);
			}
			// The offset is added last, so all checks above work in parent-relative coordinates.
			newX += offsetX;
			newY += offsetY;
			return PdfRectangleUtil.CreateRectangle(newX, newY, newWidth, newHeight);
		}

		/// <summary>
		/// The margin grows the rectangle by that amount on every side.
		/// </summary>
		public static Rectangle CreateRectangle(double x, double y, double width, double height,
				float margin = 0f) {
			return new Rectangle(
				(float)x - margin, (float)y - margin,
				(float)x + (float)width + margin, (float)y + (float)height + margin);
		}

		public static void RotateRelativeRectangle(Rectangle pageRect, Rectangle textRect,
				out Rectangle rotatedPageRect, out Rectangle rotatedsigFootTextBounds) {
			// Shifts the page horizontally so that the rotated page and text stay in the same
			// frame. The order Right/Left feeds the Rotate call below.
			var footnoteTextRelativeToPage = new Rectangle(
				textRect.Right - pageRect.Right,
				pageRect.Bottom,
				textRect.Right - pageRect.Left,
				pageRect.Top);
			rotatedPageRect = footnoteTextRelativeToPage.Rotate();
			rotatedsigFootTextBounds = textRect.Rotate();
		}

		/// <summary>
		/// Estimates the page size of a PDF page based on the page's bounding rectangle
		/// </summary>
		/// <param name="pageRect">The absolute page rectangle</param>
		/// <returns>The estimated page size</returns>
		public static PadesSize EstimatePageSize(Rectangle pageRect) {
			// Only the aspect ratio is used, not the absolute size, so a scaled page maps to the
			// same paper. Ratios outside the Letter and Legal bands, including square pages,
			// default to A4.
			double pageRectLongSidesRatio = pageRect.Height / pageRect.Width;
			// invert the ratio if it is less than 1; i.e., the rect is landscape-oriented
			if (pageRectLongSidesRatio < 1) {
				pageRectLongSidesRatio = 1 / pageRectLongSidesRatio;
			}
			// PDF standard page sizes, and their longs sides' ratios:
			// Letter => 27.94 / 21.59 => 1.2941176470588
			// Legal => 35.6 / 21.6 => 1.6481481481481
			// A4 => 29.7 / 21 => 1.4142857142857142
			if (1.242191037 < pageRectLongSidesRatio && pageRectLongSidesRatio < 1.348506401) {
				return new PadesSize(21.59, 27.94); // Letter
			} else if (1.587143504 < pageRectLongSidesRatio && pageRectLongSidesRatio < 1.709815078) {
				return new PadesSize(21.6, 35.6); // Legal
			} else {
				return getIsoPaperSize(4); // A4
			}
		}

		public static PaperSizes EstimatePaperSize(Rectangle pageRect) {
			double pageRectLongSidesRatio = pageRect.Height / pageRect.Width;
			// invert the ratio if it is less than 1; i.e., the rect is landscape-oriented
			if (pageRectLongSidesRatio < 1) {
				pageRectLongSidesRatio = 1 / pageRectLongSidesRatio;
			}
			// PDF standard page sizes, and their longs sides' ratios:
			// Letter => 27.94 / 21.59 => 1.2941176470588
			// Legal => 35.6 / 21.6 => 1.6481481481481
			// A4 => 29.7 / 21 => 1.4142857142857142
			if (1.242191037 < pageRectLongSidesRatio && pageRectLongSidesRatio < 1.348506401) {
				return PaperSizes.Letter;
			} else if (1.587143504 < pageRectLongSidesRatio && pageRectLongSidesRatio < 1.709815078) {
				return PaperSizes.Legal;
			} else {
				return PaperSizes.A4;
			}
		}

		/// <summary>
		/// Computes a multiply for a constant in centimeters to PDF points, a unit of measure used natively
		/// by PDF.
		/// </summary>
		/// <param name="pageRectangle">The underlying PDF page rectangle</param>
		/// <param name="pageOptimization">
		/// How to compute the measurements of the page, or null if to automatically guess
		/// ones.
		/// </param>
		/// <returns>
		/// The multiply used to convert the constant in centimeters to PDF points. So, a
		/// "centimetersAsPoints" measure can be converted to PDF points by
		/// "pdfPointsMeasure = centimetersAsPointsMeasure * PdfRectangleUtil.ComputePointsPerCmFactor(...)".
		/// </returns>
		public static double ComputePointsPerCmFactor(Rectangle pageRectangle,
				PadesPageOptimization pageOptimization) {

			PadesSize paperSize;
			PageOrientations? pageOrientation;
			// Without optimization settings, paper size and orientation are both guessed from the
			// page.
			if (pageOptimization == null) {
				paperSize = EstimatePageSize(pageRectangle);
				pageOrientation = PageOrientations.Auto;
			} else if (!pageOptimization.PaperSize.HasValue) {
				paperSize = EstimatePageSize(pageRectangle);
				pageOrientation = pageOptimization.PageOrientation;
			} else {
				pageOrientation = pageOptimization.PageOrientation;
				switch (pageOptimization.PaperSize.Value) {
					case PaperSizes.A0:
						paperSize = getIsoPaperSize(0);
						break;
					case PaperSizes.A1:
						paperSize = getIsoPaperSize(1);
						break;
					case PaperSizes.A2:
						paperSize = getIsoPaperSize(2);
						break;
					case PaperSizes.A3:
						paperSize = getIsoPaperSize(3);
						break;
					case PaperSizes.A4:
						paperSize = getIsoPaperSize(4);
						break;
					case PaperSizes.A5:
						paperSize = getIsoPaperSize(5);
						break;
					case PaperSizes.A6:
						paperSize = getIsoPaperSize(6);
						break;
					case PaperSizes.A7:
						paperSize = getIsoPaperSize(7);
						break;
					case PaperSizes.A8:
						paperSize = getIsoPaperSize(8);
						break;
					case PaperSizes.Custom:
						// Custom paper needs an explicit size; otherwise this throws instead of
						// guessing.
						if (pageOptimization.CustomPaperSize == null) {
							throw new ArgumentException(
								"Trying to use automatic page optimization with a custom paper " +
								"size, but custom size was not informed");
						}
						paperSize = pageOptimization.CustomPaperSize;
						break;
					case PaperSizes.Ledger:
						paperSize = new PadesSize(27.9, 43.2);
						break;
					case PaperSizes.Legal:
						paperSize = new PadesSize(21.6, 35.6);
						break;
					case PaperSizes.Letter:
						paperSize = new PadesSize(21.59, 27.94);
						break;
					default:
						paperSize = getIsoPaperSize(4);
						break;
				}
			}

			return calculatePointsPerCm(
				pageRectangle.Width, pageRectangle.Height,
				paperSize.Width, paperSize.Height,
				pageOrientation.Value);
		}

		private static double calculatePointsPerCm(float pageRenderedWidth, float pageRenderedHeight,
				double paperNotRotatedWidth, double paperNotRotatedHeight,
				PageOrientations pageOrientation) {

			// Paper sizes must be given portrait-first; all sizes in the table above satisfy this.
			if (paperNotRotatedWidth > paperNotRotatedHeight) {
				throw new ArgumentException(
					"The longest side of the paper is expected as the height parameter");
			}

			// Auto treats a square page as portrait.
			if (pageOrientation == PageOrientations.Auto) {
				// Estimate orientation based on aspect ratio
				pageOrientation = pageRenderedHeight >= pageRenderedWidth
					? PageOrientations.Portrait : PageOrientations.Landscape;
			}

			if (pageOrientation == PageOrientations.Landscape) {
				// Rotate paper
				double auxHeight = paperNotRotatedHeight;
				paperNotRotatedHeight = paperNotRotatedWidth;
				paperNotRotatedWidth = auxHeight;
			}

			var renderedPageRatio = pageRenderedHeight / pageRenderedWidth;
			var paperRatio = paperNotRotatedHeight / paperNotRotatedWidth;

			// There are two ways of converting the page points to its physical size
			if (renderedPageRatio > paperRatio) {
				// By rendered height / real world height ratio
				return pageRenderedHeight / paperNotRotatedHeight;
			} else {
				// By rendered width / real world width ratio 
				return pageRenderedWidth / paperNotRotatedWidth;
			}
		}

		private static PadesSize getIsoPaperSize(int level) {
			// ISO A-series from the A0 area of 1 m² with side ratio √2, rounded down to mm after a
			// 0.2 mm bias. Level 4 gives 21.0 x 29.7 cm.
			double width = (Math.Floor(
				1000 * Math.Pow(2, -0.25 - ((double)level / 2)) + 0.2)) / 10;
			double height = (Math.Floor(
				1000 * Math.Pow(2, 0.25 - ((double)level / 2)) + 0.2)) / 10;
			return new PadesSize(width, height);
		}
	}
}
