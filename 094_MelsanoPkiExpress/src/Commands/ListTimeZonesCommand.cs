/*
 * Lists the operating system's time zones, optionally narrowed to those whose base UTC offset
 * equals a value given with --utcoffset. The command returns a result object, and that object's
 * ToString produces the console text as a count line followed by a two-column Id/Display table.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System;
using System.Linq;

namespace Melsano.PkiExpress.Commands {


    class ListTimeZonesCommandResult {

        public ICollection<TimeZoneInfo> TimeZones { get; set; }

        /// <summary>
        /// An empty collection yields a single message line. Otherwise a count line is written,
        /// singular for exactly one zone, followed by a header, a dash row and one row per zone.
        /// TimeZones must be set before this is called.
        /// </summary>
        public override string ToString() {

            if (!TimeZones.Any()) return "No time zones found.";

            var sb = new System.Text.StringBuilder();

            if (TimeZones.Count > 1) {
                sb.AppendLine(string.Format("{0} time zones found.", TimeZones.Count));
            } else {
                sb.AppendLine("1 time zone found.");
            }

            sb.AppendLine();

            // Both columns are left-aligned and padded to 60 and 55 characters. A longer value is
            // not cut but pushes the rest of its row to the right.
            string format = "{0,-60}{1,-55}";

            sb.AppendLine(string.Format(format, "Id", "Display"));
            sb.AppendLine(string.Format(format, "--------------", "--------------"));
            foreach (var tz in TimeZones) {
                sb.Append(string.Format(format, tz.Id, tz.DisplayName));
                sb.AppendLine();
            }

            sb.AppendLine();
            return sb.ToString();
        }

    }


    class ListTimeZonesCommand : Command<ListTimeZonesCommandOptions, ListTimeZonesCommandResult> {

        public override string Name {
            get {
                return "listtimezones";
            }
        }

        public override string Description {
            get {
                return "Lists system time zones";
            }
        }

        public override int? MaxArguments {
            get {
                return 0;
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                return new[] {
                    "pkie " + Name + " [OPTIONS]",
                    string.Empty,
                    "Options:",
                    "  --utcoffset    Filter time zones based on UTC offset",
                    "                 (example values: -03, +03:00)"
                    };
            }
        }

        protected override ListTimeZonesCommandResult Execute(List<string> arguments, ListTimeZonesCommandOptions options) {

            ICollection<TimeZoneInfo> results;

            if (!string.IsNullOrEmpty(options.UtcOffset)) {

                // The length is checked before parsing: "+03:00" (6 characters) passes, while "-3"
                // (2 characters) is rejected.
                if (options.UtcOffset.Length < 4 || options.UtcOffset.Length > 6)
                    throw new CommandException("Invalid UTC offset provided.", ReturnCodes.InvalidUtcOffset);

                TimeSpan ts;

                // A leading '+' is removed before parsing and a '-' is left for the parser. So
                // "+03:00" becomes "03:00", which parses to 3 hours, and "-03:00" parses to minus
                // 3 hours.
                if (!TimeSpan.TryParse(options.UtcOffset.IndexOf('+') == 0 ? options.UtcOffset.Substring(1) : options.UtcOffset, out ts))
                    throw new CommandException("Invalid UTC offset provided.", ReturnCodes.InvalidUtcOffset);

                // The match is on BaseUtcOffset, so daylight-saving shifts are ignored and a zone
                // matches on its standard offset only.
                results = TimeZoneInfo.GetSystemTimeZones().Where(tz => tz.BaseUtcOffset.Equals(ts)).ToList();
            } else {
                // Without a filter, the system collection is returned as is.
                results = TimeZoneInfo.GetSystemTimeZones();
            }

            return new ListTimeZonesCommandResult() { TimeZones = results };
        }
    }
}
