using System.Text;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// SubRip subtitles for an order's video: one cue over the whole recording naming the order and
/// its holder.
/// </summary>
public static class SrtFileService
{
    public static string GetSrtFileContent(Order order)
    {
        var sb = new StringBuilder();
        sb.Append("1\n");
        sb.Append("00:00:00,000 --> 99:59:59,999\n");
        sb.Append($"{order.Number} - {order.Holder?.Name}\n\n");
        return sb.ToString();
    }
}
