/*
 * Builds console output as a list of text sections, each with an optional colour, for the commands
 * to print. Name/value tables are rendered as rows whose names are padded to the widest name. The
 * conversion helpers fill tables from certificate models and write validation results as coloured,
 * labelled lines, recursing into nested results with deeper indentation.
 */
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melsano.PkiExpress.ConsoleOutput {

	/// <summary>
	/// A piece of console text, optionally coloured (see Command.Run).
	/// </summary>
	internal class ConsoleOutputSection {
		public string Content { get; set; }
		public ConsoleColor? ForegroundColor { get; set; }
		public ConsoleColor? BackgroundColor { get; set; }
	}

	/// <summary>
	/// Name/value rows printed with the names padded to one column.
	/// </summary>
	internal class ConsoleOutputTable {
		public List<KeyValuePair<string, string>> Rows { get; } = new List<KeyValuePair<string, string>>();

		public void Add(string name, object value) {
			// A null value is stored as an empty string, so every row prints.
			Rows.Add(new KeyValuePair<string, string>(name, value?.ToString() ?? string.Empty));
		}
	}

	internal class ConsoleOutputBuilder {
		private readonly List<ConsoleOutputSection> sections = new List<ConsoleOutputSection>();

		public void Append(string text, ConsoleColor? color = null) {
			// Append and AppendLine set only the foreground colour; the background stays null.
			sections.Add(new ConsoleOutputSection { Content = text, ForegroundColor = color });
		}

		public void AppendLine(string text = "", ConsoleColor? color = null) {
			Append(text + Environment.NewLine, color);
		}

		public void AppendTable(ConsoleOutputTable table) {
			// An empty table prints nothing. Without this check, Max would throw on an empty
			// sequence.
			if (!table.Rows.Any()) return;
			// Example: with the names "Subject" (7 characters) and "Valid until" (11 characters),
			// the first row prints as "Subject     : value".
			var width = table.Rows.Max(r => r.Key.Length);
			foreach (var row in table.Rows) {
				AppendLine(row.Key.PadRight(width) + " : " + row.Value);
			}
		}

		public IEnumerable<ConsoleOutputSection> GetOutput() {
			// The list itself is returned, so sections appended later also show up through it.
			return sections;
		}
	}

	/// <summary>
	/// Console renderings of the result models.
	/// </summary>
	internal static class ConsoleOutputConversions {

		/// <summary>
		/// A null certificate adds no rows. The e-mail, thumbprint, CPF and CNPJ rows appear only
		/// when those values exist.
		/// </summary>
		public static void AddConsoleOutputItems(CertificateModel certificate, ConsoleOutputTable table) {
			if (certificate == null) return;
			table.Add("Subject", certificate.SubjectName);
			table.Add("Issuer", certificate.IssuerName);
			if (!string.IsNullOrEmpty(certificate.Email)) table.Add("Email", certificate.Email);
			if (certificate.Thumbprint != null) table.Add("Thumbprint", Convert.ToHexString(certificate.Thumbprint));
			table.Add("Valid from", certificate.ValidityStart);
			table.Add("Valid until", certificate.ValidityEnd);
			if (certificate.PkiBrazil != null) {
				if (!string.IsNullOrEmpty(certificate.PkiBrazil.CPF)) table.Add("CPF", certificate.PkiBrazil.CPF);
				if (!string.IsNullOrEmpty(certificate.PkiBrazil.CNPJ)) table.Add("CNPJ", certificate.PkiBrazil.CNPJ);
			}
		}

		/// <summary>
		/// Errors in red, warnings in yellow, passed checks in green; nested results indented.
		/// </summary>
		public static void WriteConsoleOutput(ValidationResultsModel results, ConsoleOutputBuilder output, int indent = 0) {
			if (results == null) return;
			// Each level of nesting adds two spaces before the label.
			var pad = new string(' ', indent * 2);
			write(results.Errors, "Error", ConsoleColor.Red, pad, output, indent);
			write(results.Warnings, "Warning", ConsoleColor.Yellow, pad, output, indent);
			write(results.PassedChecks, "Passed", ConsoleColor.Green, pad, output, indent);
		}

		private static void write(List<ValidationItemModel> items, string label, ConsoleColor color, string pad, ConsoleOutputBuilder output, int indent) {
			if (items == null) return;
			foreach (var item in items) {
				output.Append(pad);
				output.Append("[" + label + "]", color);
				output.AppendLine(" " + item.Message + (string.IsNullOrEmpty(item.Detail) ? "" : " (" + item.Detail + ")"));
				// Nested results are written right under the item that contains them, one level
				// deeper.
				WriteConsoleOutput(item.InnerValidationResults, output, indent + 1);
			}
		}
	}
}
