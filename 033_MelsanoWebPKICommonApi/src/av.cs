/*
 * Groups a file path with a PAdES policy, output settings and timestamp requester.
 */
using Melsano.WebPki.CommonApi;

internal sealed class av
{
    public string FilePath { get; set; }
    public PadesPolicies Policy { get; set; }
    public FileOutputModel Output { get; set; }
    public TimestampRequesterModel TsRequester { get; set; }
}
