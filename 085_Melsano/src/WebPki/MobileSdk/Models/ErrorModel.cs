using System;

namespace Melsano.WebPki.MobileSdk.Models
{
	/// <summary>
	/// Error payload built on the client side; Code holds the enum name and Message always starts
	/// with "TELRETO error:".
	/// </summary>
	public class ErrorModel
	{
		public string Message { get; set; }

		public string Code { get; set; }

		public string Detail { get; set; }

		public ValidationResultsModel ValidationResults { get; set; }

		public static ErrorModel Create(ErrorCodes code)
		{
			var message = formatMessage(code);
			return new ErrorModel
			{
				Code = code.ToString(),
				Message = message
			};
		}

		public static ErrorModel Create(ErrorCodes code, string detailFormat, params object[] detailArgs)
		{
			// A null format leaves Detail null; otherwise the args are formatted into it, so
			// braces in the format must match the args.
			var detail = detailFormat == null ? null : String.Format(detailFormat, detailArgs);
			var message = formatMessage(code, detail);
			return new ErrorModel
			{
				Code = code.ToString(),
				Detail = detail,
				Message = message
			};
		}

		private static string formatMessage(ErrorCodes code, string detail = null)
		{
			// Null and empty detail both fall back to the short form, e.g. "TELRETO error: X".
			if (String.IsNullOrEmpty(detail))
			{
				return String.Format("TELRETO error: {0}", code);
			}
			else
			{
				return String.Format("TELRETO error: {0} ({1})", code, detail);
			}
		}
	}
}
