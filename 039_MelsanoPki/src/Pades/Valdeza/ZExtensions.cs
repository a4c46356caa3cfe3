/*
 * Extension helpers around iTextSharp used by the signing code. Most are thin lookups. FitText
 * searches for a font size at which a text fits a rectangle by repeatedly simulating layout with
 * ColumnText.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza {
	internal static class ZExtensions {
		public static void MarkUsed(this PdfStamper stamper, PdfObject o) {
			stamper.GetStamperImp().MarkUsed(o);
		}

		public static bool IsSignaturaLtvTimestamp(this AcroFields obj, string name) {
			var dic = obj.GetSignatureDictionary(name);
			if (dic == null) {
				return false;
			}

			var filter = dic.GetAsName(PdfName.Subfilter);
			// True only when the field has a signature dictionary and its SubFilter is
			// ETSI.RFC3161.
			return ZPdfName.ETSI_RFC3161.Equals(filter);
		}

		public static IDictionary<string, string> GetMetadata(this PdfReader reader) {
			var result = new Dictionary<string, string>();
			foreach (var key in reader.Info.Keys) {
				// Each value is stored as its ToString text, and the returned dictionary is
				// read-only.
				result[key.ToString()] = reader.Info[key].ToString();
			}

			return new ReadOnlyDictionary<string, string>(result);
		}

		public static float FitText(Font font, string text, Rectangle rect, float fontSize, float leading = 1.5f, int runDirection = PdfWriter.RUN_DIRECTION_DEFAULT) {
			// A non-positive fontSize is first estimated from line breaks. For example, a text
			// with one CR and one LF counts as 2 lines, and a rectangle 40 points high then gives
			// 19.999.
			if (fontSize <= 0) {

				var charArray = text.ToCharArray();
				int returnCount = 0;
				int newLineCount = 0;

				for (int i = 0; i < charArray.Length; i++) {
					if (charArray[i] is '\n') {
						newLineCount++;
						continue;
					}

					if (charArray[i] is '\r') {
						returnCount++;
						continue;
					}
				}

				// caso haja combinação entre quebras de linhas RN ou NR conta-se apenas a maior
				int countLines = Math.Max(returnCount, newLineCount) + 1;
				fontSize = (Math.Abs(rect.Height) / countLines) - 0.001f; // para garantir abaixo 1 linha abaixo do limite
			}

			// Font.Size is changed in place and is left at the last size tried.
			font.Size = fontSize;

			// optimize initial font size for - quick check:
			Phrase phrase = new Phrase(text, font);

			ColumnText ct = new ColumnText(null);
			ct.SetSimpleColumn(phrase, rect.Left, rect.Bottom, rect.Right, rect.Top, fontSize, Element.ALIGN_LEFT);
			ct.RunDirection = runDirection;
			ct.SetLeading(0, leading);

			if ((ct.Go(true) & ColumnText.NO_MORE_TEXT) != 0) {
				// all text fits with initial font size.
				return fontSize;
			}

			// relative precision of the search
			float fs1 = 0.1f;
			float r1 = 0;
			float r2 = fontSize;
			float into = fontSize;
			// Bisects between 0 and the starting size for at most 50 steps. It returns a fitting
			// size once the interval is narrower than 10% of that size; otherwise it returns the
			// last midpoint, which may not fit.
			for (int i = 0; i < 50; i++) {

				into = (r1 + r2) / 2;
				ColumnText columntext = new ColumnText(null);
				font.Size = into;
				columntext.SetSimpleColumn(
				   new Phrase(text, font),
				   rect.Left,
				   rect.Bottom,
				   rect.Right,
				   rect.Top,
				   into,
				   Element.ALIGN_LEFT
				);
				columntext.RunDirection = runDirection;
				columntext.SetLeading(0, leading);

				if ((columntext.Go(true) & ColumnText.NO_MORE_TEXT) != 0) {
					// text fits
					if (r2 - r1 < into * fs1) {
						return into;
					}
					r1 = into;
				} else
					r2 = into;
			}

			return into;
		}
	}
}
