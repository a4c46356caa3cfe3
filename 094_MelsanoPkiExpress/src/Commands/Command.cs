/*
 * Provides the command framework: the non-generic Command exposes metadata and Run, and
 * Command<TOptions, TResult> implements Run by parsing tokens into an options object through
 * reflection, validating argument counts, checking activation, calling the derived Execute and
 * rendering its result. Tokens starting with "--" are matched to a property's long name and tokens
 * starting with "-" to its ShortName; all other tokens become positional arguments. Activation is
 * checked with renewal allowed unless SkipActivation is true. The result goes to the -o file or
 * the console, and BadSyntaxException, CommandException and ValidationException are mapped to
 * return codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using ILogger = Serilog.ILogger;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Melsano.PkiExpress.Configuration;
using Newtonsoft.Json;
using System.IO;
using Melsano.PkiExpress.ConsoleOutput;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using System.Net.NetworkInformation;
using Melsano.PkiExpress.Attributes;
using System.Text;
using Melsano.PkiExpress.Licensing;

namespace Melsano.PkiExpress.Commands {
	/// <summary>
	/// Run receives the raw option tokens and returns a ReturnCodes value; derived commands
	/// normally inherit Run from Command&lt;TOptions, TResult&gt;.
	/// </summary>
	internal abstract class Command {

		#region Properties to be implemented by derived types

		public abstract string Name { get; }
		public abstract string Description { get; }
		public abstract IEnumerable<string> Syntax { get; }
		public abstract ReturnCodes Run(IEnumerable<string> options);

		#endregion

		#region Properties to be overriden by derived types

		public virtual bool SkipActivation {
			get {
				return false;
			}
		}

		/// <summary>
		/// Counts only positional arguments, not option names or their values.
		/// </summary>
		public virtual int MinArguments {
			get {
				return 0;	// no minimum by default
			}
		}

		public virtual int? MaxArguments {
			get {
				return null;	// no maximum by default
			}
		}

		#endregion

		#region Syntax print

		public void PrintSyntax() {
			foreach (string line in this.Syntax) {
				Console.WriteLine(line);
			}
		}

		#endregion
	}

	/// <summary>
	/// Shorthand for commands whose result is lines of text, which Run joins with CRLF.
	/// </summary>
	internal abstract class Command<TOptions> : Command<TOptions, IEnumerable<string>> where TOptions : CommonOptions {
	}

	internal abstract class Command<TOptions, TResult> : Command where TOptions : CommonOptions {

		/// <summary>
		/// Each closed generic type has its own static field, all logging under the Command
		/// context.
		/// </summary>
		static ILogger logger = Log.ForContext<Command>();

		protected abstract TResult Execute(List<string> arguments, TOptions options);

		public override ReturnCodes Run(IEnumerable<string> options) {

			logger.Debug("Running " + Name);
			logger.Debug("Options: " + string.Join(" ", options));

			try {

				Type optsType = typeof (TOptions);
				// TOptions needs a public parameterless constructor; every parsed value is set on
				// this fresh instance.
				TOptions opts = Activator.CreateInstance<TOptions>();

				// parse options and arguments

				Queue<string> optionsQueue = new Queue<string>(options);
				List<string> arguments = new List<string>();
				while (optionsQueue.Any()) {
					string arg = optionsQueue.Dequeue();
					// Every token beginning with "-" is taken as an option name, so such a value
					// cannot be passed as a positional argument.
					if (!arg.StartsWith("-")) {
						arguments.Add(arg);
					} else {
						PropertyInfo prop;
						// Names compare case-insensitively, so "--Check" and "-C" both set
						// ActivateCommandOptions.Check.
						if (arg.StartsWith("--")) {
							prop = optsType.GetProperties()
								.FirstOrDefault(
									p => getPropertyLongName(p).Equals(
										arg.Substring(2), StringComparison.OrdinalIgnoreCase));
						} else {
							prop = optsType.GetProperties()
								.FirstOrDefault(
									p => getPropertyShortName(p).Equals(
										arg.Substring(1), StringComparison.OrdinalIgnoreCase));
						}

						if (prop == null) {
							throw new BadSyntaxException("Invalid option " + arg);
						}

						// Booleans are flags with no value; string, List<string> and int options
						// consume the next token whatever it looks like, and a repeated list
						// option appends, e.g. "-fr a=x -fr b=y" yields two entries.
						if (prop.PropertyType == typeof (bool)) {
							prop.SetValue(opts, true);
						} else if (prop.PropertyType == typeof (string)) {
							if (!optionsQueue.Any()) {
								throw new BadSyntaxException(
									"Expected value for --" + getPropertyLongName(prop) +
									" (-" + getPropertyShortName(prop) + ")");
							}
							prop.SetValue(opts, optionsQueue.Dequeue());
						} else if (prop.PropertyType == typeof(List<string>)) {
							if (!optionsQueue.Any()) {
								throw new BadSyntaxException(
									"Expected value for --" + getPropertyLongName(prop) +
									" (-" + getPropertyShortName(prop) + ")");
							}
							// The null check covers list properties that have no initializer.
							List<string> list = (List<string>) prop.GetValue(opts);
							if (list == null) {
								list = new List<string>();
								prop.SetValue(opts, list);
							}
							list.Add(optionsQueue.Dequeue());
						} else if (prop.PropertyType == typeof (int)) {
							if (!optionsQueue.Any()) {
								throw new BadSyntaxException(
									"Expected value for --" + getPropertyLongName(prop) +
									" (-" + getPropertyShortName(prop) + ")");
							}
							string intStr = optionsQueue.Dequeue();
							int intVal;
							// Rejects non-numeric or out-of-range values such as "10s" with a
							// BadSyntax message naming both option forms.
							if (!Int32.TryParse(intStr, out intVal)) {
								throw new BadSyntaxException(
									"Expected explicit integer instead of '" + intStr +
									"' for --" + getPropertyLongName(prop) +
									" (-" + getPropertyShortName(prop) + ")");
							}

							prop.SetValue(opts, intVal);
						} else {
							throw new NotSupportedException("Unsupported option type " + prop.PropertyType);
						}
					}
				}

				// Only reference-type values can be null here, so [Required] effectively applies
				// to string and list options; with no tokens at all the message is empty and only
				// the syntax help is printed.
				foreach (PropertyInfo prop in optsType.GetProperties()) {
					if (prop.GetCustomAttribute<RequiredAttribute>() != null) {
						if (prop.GetValue(opts) == null) {
							throw new BadSyntaxException(
								options.Any() ? "Expected value for --" + getPropertyLongName(prop) +
								" (-" + getPropertyShortName(prop) + ")" : string.Empty);
						}
					}
				}


				// validate arguments

				if (arguments.Count < MinArguments) {
					throw new BadSyntaxException(string.Format(
						"Not enough arguments for command '{0}'. Expected at least {1}; was {2}.",
						this.Name, MinArguments, arguments.Count));
				}

				// Null means no upper bound, so the maximum check is skipped.
				if (MaxArguments != null) {
					if (arguments.Count > MaxArguments) {
						throw new BadSyntaxException(string.Format(
							"Too many arguments for command '{0}'. Expected no more than {1}; was {2}.",
							this.Name, MaxArguments, arguments.Count));
					}
				}

				// Check(true, ...) may return a renewable activation even when the state is not
				// Active; the command stops with NotActivated only if that is absent or
				// TryRenewActivation fails, with the message chosen by whether the state is Stale.
				if (!SkipActivation) {
					SignedActivation renewableActivation;
					ActivationStates activationCheck = Activation.Check(true, out renewableActivation);
					if(activationCheck != ActivationStates.Active) {

						// Tries to reactivate, in case the activation cannot be renewed normally
						if(renewableActivation == null || !Activation.TryRenewActivation(renewableActivation.TbsActivation.License)) {
							throw new CommandException(
								activationCheck == ActivationStates.Stale ? "O número de série " +
									"da(s) máquina(s) na licença é diferente do(s) da local" : "Nenhuma licença foi encontrada para esta máquina. " +
									"Verifique se você invocou o comando 'Activate' com a licença correta.",
								ReturnCodes.NotActivated);
						}

					}

				}


				// execute command!

				TResult result = Execute(arguments, opts);


				// output result

				if (result != null) {
					string strResult = null;
					byte[] binaryResult = null;
					IEnumerable<ConsoleOutputSection> consoleResult = null;
					// Order matters: string collections always print as text even with -js or
					// -b64; then -b64 (compact JSON, base64 of its UTF-8 bytes) beats -js, and
					// both beat binary and console results.
					if (result is IEnumerable<string>) {
						// result is string collection
						strResult = string.Join("\r\n", (IEnumerable<string>)result);
					} else if (opts.Base64) {
						// outputs base64
						strResult = Convert.ToBase64String(
							Encoding.UTF8.GetBytes(
								JsonConvert.SerializeObject(result, Formatting.None, getJsonSerializerSettings())));
					} else if (opts.Json) {
						// outputs json
						strResult = JsonConvert.SerializeObject(result, Formatting.Indented, getJsonSerializerSettings());
					} else if (result is IBinaryResult) {
						// result is binary
						binaryResult = ((IBinaryResult)result).GetBinary();
					} else if (result is IConsoleResult) {
						// result is a special console output
						consoleResult = ((IConsoleResult)result).GetConsoleOutput();
					} else {
						// default: simple .ToString()
						strResult = result.ToString();
					}

					// With -o every result becomes bytes: console sections are concatenated
					// without colours and text is UTF-8 encoded with no trailing newline.
					if (!string.IsNullOrEmpty(opts.Output)) {
						// result should be written to a file
						if (binaryResult == null) {
							if (consoleResult != null) {
								binaryResult = System.Text.Encoding.UTF8.GetBytes(string.Join("", consoleResult.Select(o => o.Content)));
							} else {
								binaryResult = System.Text.Encoding.UTF8.GetBytes(strResult);
							}
						}
						File.WriteAllBytes(opts.Output, binaryResult);
					} else {
						// result should be written to the console
						if (binaryResult != null) {
							// Binary output is written raw to standard output, bypassing console
							// text encoding.
							using (var so = Console.OpenStandardOutput()) {
								so.Write(binaryResult, 0, binaryResult.Length);
							}
						} else if (consoleResult != null) {
							foreach (var section in consoleResult) {
								if (section.ForegroundColor != null) {
									Console.ForegroundColor = section.ForegroundColor.Value;
								}
								if (section.BackgroundColor != null) {
									Console.BackgroundColor = section.BackgroundColor.Value;
								}
								Console.Write(section.Content);
								// Colours are reset after every section so one section's colours
								// never carry into the next.
								Console.ResetColor();
							}
						} else {
							Console.WriteLine(strResult);
						}
					}
				}

				logger.Information("Command '" + Name + "' completed successfully.");

				return ReturnCodes.Ok;

			} catch (BadSyntaxException ex) {
				// Bad syntax prints the message, if any, then the full Syntax help, and returns
				// BadSyntax.
				string optsStr = options.Any()
					? "Failed options: " + string.Join(", ", options.Select(o => "`" + o + "`"))
					: "No options given";
				logger.Warning("Command '" + Name + "' failed due to bad syntax. " + optsStr);
				if (!string.IsNullOrEmpty(ex.Message)) {
					Console.WriteLine(ex.Message);
					Console.WriteLine();
					Console.WriteLine();
				}
				PrintSyntax();
				return ReturnCodes.BadSyntax;
			} catch (CommandException ex) {
				logger.Error(ex,
					string.Format("Command '{0}' failed with an exception and return code {1} ({2}).", 
						Name, (int)ex.ReturnCode, ex.ReturnCode));
				// The message may be empty, as with Activate -c, in which case only a blank line
				// is printed.
				Console.WriteLine(ex.Message);
				return ex.ReturnCode;
			} catch (Pki.ValidationException ex) {
				// The exception is printed through its ToString; exceptions of other types are not
				// caught here and leave Run.
				logger.Warning(ex, "Validation error while executing command " + Name);
				Console.WriteLine(string.Format(
					"Validation failed: {0}\r\n\r\n" +
					"Use the -js option to print the complete validation results to a JSON.", ex));
				return ReturnCodes.ValidationFailed;
			}
		}

		#region Static methods

		/// <summary>
		/// Falls back to the lower-cased property name, e.g. Thumbprint becomes --thumbprint.
		/// </summary>
		private static string getPropertyLongName(PropertyInfo property) {
			LongNameAttribute attr = property.GetCustomAttribute<LongNameAttribute>();
			if (attr == null) {
				// No LongNameAttribute, use property's name lower-cased
				return property.Name.ToLower();
			} else {
				return attr.LongName;
			}
		}

		/// <summary>
		/// Returns null when the property has no ShortName attribute.
		/// </summary>
		private static string getPropertyShortName(PropertyInfo property) {
			ShortNameAttribute attr = property.GetCustomAttribute<ShortNameAttribute>();
			return attr != null ? attr.ShortName : null;
		}

		/// <summary>
		/// camelCase property names and enums written as their names, shared by -js and -b64
		/// output.
		/// </summary>
		private static JsonSerializerSettings getJsonSerializerSettings() {
			return new JsonSerializerSettings {
				ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
				Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() },
			};
		}

		#endregion
	}
}
