/*
 * Converts a ValidationResultsModel into three lists of ValidationItem (passed checks, errors,
 * warnings) and derives counts, validity and text reports from them. Text output starts with a
 * summary line and then lists errors, warnings and passed checks in that order; each item's nested
 * results are indented one more tab level, so deep trees render as tab-indented outlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melsano.WebPki.MobileSdk.Models
{
	public class ValidationResults
	{
		public List<ValidationItem> PassedChecks { get; private set; }
		public List<ValidationItem> Errors { get; private set; }
		public List<ValidationItem> Warnings { get; private set; }

		/// <summary>
		/// Sum of all three lists, e.g. 3 passed, 1 error and 1 warning give 5.
		/// </summary>
		public int ChecksPerformed => PassedChecks.Count + Errors.Count + Warnings.Count;

		/// <summary>
		/// Warnings never make results invalid; only a non-empty Errors list does.
		/// </summary>
		public bool IsValid => Errors.Count == 0;

		public bool HasErrors => Errors.Count > 0;

		public bool HasWarnings => Warnings.Count > 0;

		public string Summary => getSummary(0);

		public string ErrorsSummary
		{
			get
			{
				// Callers must check HasErrors first; the result joins items with commas, e.g.
				// "Expired (2020), Revoked".
				if (!HasErrors) throw new InvalidOperationException();
				var errorMsgs = Errors.Select(e => string.Format("{0}{1}", e.Message, string.IsNullOrEmpty(e.Detail) ? "" : " (" + e.Detail + ")"));
				return string.Join(", ", errorMsgs);
			}
		}

		internal ValidationResults(ValidationResultsModel model)
		{
			// ConvertAll is called on each model list, so all three must be non-null or a
			// NullReferenceException is thrown.
			PassedChecks = model.PassedChecks.ConvertAll(m => new ValidationItem(m));
			Warnings = model.Warnings.ConvertAll(m => new ValidationItem(m));
			Errors= model.Errors.ConvertAll(m => new ValidationItem(m));
		}

		public override string ToString()
		{
			return ToString(0);
		}

		internal string ToString(int identationLevel)
		{
			var tab = new string('\t', identationLevel);
			var output = new StringBuilder();
			output.Append(getSummary(identationLevel));

			if (Errors.Count > 0)
			{
				output.AppendLine();
				output.AppendLine(tab + "Errors:");
				output.Append(string.Join(Environment.NewLine, Errors.Select(e => tab + "- " + e.ToString(identationLevel))));
			}

			if (Warnings.Count > 0)
			{
				output.AppendLine();
				output.AppendLine(tab + "Warnings:");
				output.Append(string.Join(Environment.NewLine, Warnings.Select(w => tab + "- " + w.ToString(identationLevel))));
			}

			if (PassedChecks.Count > 0)
			{
				output.AppendLine();
				output.AppendLine(tab + "Passed checks:");
				output.Append(string.Join(Environment.NewLine, PassedChecks.Select(e => tab + "- " + e.ToString(identationLevel))));
			}

			return output.ToString();
		}

		private string getSummary(int identationLevel)
		{
			var tab = new string('\t', identationLevel);
			var output = new StringBuilder();

			output.Append(tab + "Validation results:");

			// No space follows the colon, e.g. 1 error, 1 warning and 3 passed give "Validation
			// results:5 checks performed, 1 errors, 1 warnings, 3 passed".
			if (ChecksPerformed == 0)
			{
				output.Append("no checks performed");
			}
			else
			{
				output.AppendFormat(string.Format("{0} checks performed", ChecksPerformed));

				if (Errors.Count > 0)
				{
					output.AppendFormat(string.Format(", {0} errors", Errors.Count));
				}

				if (Warnings.Count > 0)
				{
					output.AppendFormat(string.Format(", {0} warnings", Warnings.Count));
				}

				if (PassedChecks.Count > 0)
				{
					// With only passed checks, e.g. 2 of them, the line ends "2 checks performed,
					// all passed".
					if (Errors.Count == 0 && Warnings.Count == 0)
					{
						output.Append(", all passed");
					}
					else
					{
						output.AppendFormat(string.Format(", {0} passed", PassedChecks.Count));
					}
				}
			}

			return output.ToString();
		}
	}
}
