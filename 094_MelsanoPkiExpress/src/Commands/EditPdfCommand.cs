/*
 * Applies a set of marks, read from a JSON changes file, to a PDF and writes the result either to
 * a new file or back over the input. The arguments are the input path, the changes path and an
 * optional output path, and the overwrite option must be used exactly when no output path is
 * given. Each mark model is converted with one coordinate system in PDF points and added to a
 * single PdfMarker, which then streams the input into the output.
 */
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.WebPki.CommonApi;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StringResources;

namespace Melsano.PkiExpress.Commands {

	internal class EditPdfCommand : Command<EditPdfCommandOptions> {

		private static ILogger logger = Log.ForContext<Program>();

		public override string Name {
			get {
				return StringTable.GetString(487318811);
			}
		}

		public override string Description {
			get {
				return StringTable.GetString(487318828);
			}
		}

		public override int MinArguments {
			get {
				return 2;
			}
		}

		public override int? MaxArguments {
			get {
				return 3;
			}
		}

		public override IEnumerable<string> Syntax {
			get {
				return new[] {
					// 0
					StringTable.GetString(487311894) + Name + StringTable.GetString(487318857),
					string.Empty,
					StringTable.GetString(487311976),
					StringTable.GetString(487318898),
					StringTable.GetString(487318974),
					StringTable.GetString(487318533),
					StringTable.GetString(487318653),
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487318743),
				};
			}
		}

		protected override IEnumerable<string> Execute(List<string> arguments, EditPdfCommandOptions options) {
			var inputFile = arguments[0];
			var pdfChangesFile = arguments[1];
			var outputFile = arguments.Count > 2 ? arguments[2] : null;

			// Exactly one of an output path or the overwrite option is required: with no output
			// path and Overwrite set, true != true passes; with both given, false != true throws.
			if (string.IsNullOrEmpty(outputFile) != options.Overwrite) {
				throw new BadSyntaxException(StringTable.GetString(487320367));
			}

			var pdfChangesJson = Util.ReadFileText(pdfChangesFile, Encoding.UTF8);
			PdfChangesModel pdfChangesModel;
			try {
				pdfChangesModel = JsonConvert.DeserializeObject<PdfChangesModel>(pdfChangesJson);
			} catch (Exception ex) {
				// Any deserialization failure is reported as a CommandException with the
				// BadPdfChanges return code and the parser's message appended.
				throw new CommandException(StringTable.GetString(487320421) + ex.Message, ReturnCodes.BadPdfChanges, null);
			}

			var pdfMarker = new Melsano.Pki.Pdf.PdfMarker {
				ThrowIfSignedPdf = false
			};

			// Mark positions in the changes file are read as PDF points, and page optimization
			// comes from the same file.
			var coordinatesSystem = new PdfCoordinatesSystem {
				PageOptimization = pdfChangesModel.PageOptimization,
				MeasurementUnits = PadesMeasurementUnits.PdfPoints,
			};

			// Marks are added in the order they appear in the file, each converted with the shared
			// coordinate system and the command options.
			foreach (var markModel in pdfChangesModel.Marks) {
				var mark = ModelConversions.ToEntity(markModel, coordinatesSystem, options);
				pdfMarker.AddMark(mark);
			}

			if (outputFile != null) {
				using (var input = Util.OpenFileRead(inputFile))
				using (var output = Util.OpenFileWrite(outputFile)) {
					pdfMarker.WriteMarks(input, output);
				}

			} else {
				// if we received no output file name, write the output file to a temp file first, then overwrite the original file
				var tempFileName = Path.Combine(Configuration.ConfigManager.UserTempDir, Guid.NewGuid().ToString());

				// Writing goes to a temporary file because the input is still open for reading, so
				// the same file cannot be the output at that point.
				using (var input = Util.OpenFileRead(inputFile))
				using (var output = System.IO.File.Create(tempFileName)) {
					pdfMarker.WriteMarks(input, output);
				}

				// The copy runs only after both using blocks have closed their streams, replacing
				// the input file with the marked result.
				System.IO.File.Copy(tempFileName, inputFile, true);

				try {
					// A failed delete is only logged, since the marked PDF is already in place by
					// then.
					System.IO.File.Delete(tempFileName);
				} catch (Exception ex) {
					logger.Information(ex, StringTable.GetString(487320478));
				}
			}

			return null;
		}
	}
}
