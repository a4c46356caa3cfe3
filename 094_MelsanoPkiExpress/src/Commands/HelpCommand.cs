/*
 * Builds the help text as a list of lines that the command framework prints. With no arguments it
 * lists every registered command in an aligned column, followed by the common options. With an
 * argument it looks up that one command and prints its description and its own Syntax lines.
 */
using System.Collections.Generic;
using System.Linq;
using af.O;

namespace Melsano.PkiExpress.Commands {
    class HelpCommand : Command<CommonOptions> {

        /// <summary>
        /// Returning true marks help as not needing the activation step that other commands go
        /// through, so help can be shown at any time.
        /// </summary>
        public override bool SkipActivation {
            get {
                return true;
            }
        }

        public override string Name {
            get {
                return "help";
            }
        }

        public override string Description {
            get {
                return "Displays help information";
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                return new[] {
                    "pkie " + Name + " [COMMAND] [OPTIONS]"
                };
            }
        }

        public HelpCommand() {

        }

        protected override IEnumerable<string> Execute(List<string> arguments, CommonOptions options) {
            var res = new List<string>();
            res.Add("PKI Express " + Program.GetVersion());
            res.Add(string.Empty);
            
            // With no arguments, the general listing is printed. Otherwise only the first argument
            // is treated as a command name.
            if (!Optimized.ListAny(arguments)) {
                res.Add("Full help for the PKI Express command-line interface.");
                res.Add(string.Empty);
                res.Add("Available commands:");
                // The longest command name sets the padding width so every description starts in
                // the same column. For example, if the longest name is "listtimezones" (13
                // characters), then "help" is padded to 13 characters and followed by two spaces.
                // Max throws on an empty sequence, so at least one command must be registered.
                var maxLength = Program.Commands.Max(c => c.Name.Length);
                foreach (var c in Program.Commands) {
                    res.Add("  " + c.Name.PadRight(maxLength) + "  " + c.Description);
                }
                res.Add(string.Empty);
                res.Add("Substitute COMMAND in the syntax below with the chosen command.");
                res.Add("Substitute FILE by a file path.");
                res.Add("Parameters in [] are optional.");
                res.Add("Common options:");
                res.Add("  --help      Shows help information.");
                res.Add("  --server    Melsano Web PKI server URL.");
                res.Add("  --key       Melsano Web PKI access token.");
                res.Add("  --trust     FILE with list of trusted certificates in PEM format.");
                res.Add("  --proxy     Web proxy URL.");
                res.Add("  --user      Web proxy authentication user.");
                res.Add("  --userpass  Web proxy authentication password.");
                res.Add("  --info      Displays informational messages.");
                res.Add("  --verbose   Displays debug messages.");
                res.Add("  --logfile   Sets file path to save logs.");
                res.Add("  --json      Return a json object in the standard output stream.");
                res.Add("  --encoding  Sets the stdout encoding to UTF-8, regardless of user language");
                res.Add(string.Empty);
                res.Add("You can get help on each specific command by running 'pkie help COMMAND'.");

            } else {

                // Only arguments[0] is read; any later arguments have no effect on the output.
                var name = arguments[0];
                Command matchingCmd;
                // An unknown name is a syntax error; it does not fall back to the general listing.
                if (!Program.TryGetCommand(name, out matchingCmd)) {
                    throw new BadSyntaxException("No help information for unknown command: " + name);
                }

                res.Add("Full help for the '" + matchingCmd.Name + "' command: " + matchingCmd.Description);
                res.Add(string.Empty);
                // The per-command help is exactly that command's Syntax lines, appended after the
                // name and description line.
                res.AddRange(matchingCmd.Syntax);
                
            }

            return res;
        }
    }
}
