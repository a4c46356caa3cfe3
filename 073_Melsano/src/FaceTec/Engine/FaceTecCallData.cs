/*
 * Nullable record of one call's path, request method and time, kept both as a date string and as
 * epoch seconds in an int.
 */
using Melsano.FaceTec.Client;

namespace Melsano.FaceTec.Engine
{
    public class FaceTecCallData
    {
        public string? Tid { get; set; }

        public string? Path { get; set; }

        public string? Date { get; set; }

        public int? EpochSecond { get; set; }

        public string? RequestMethod { get; set; }

    }
}
