/*
 * Processing stages reported in flowStatus; the converter maps each JSON string to the member with
 * the same name, and a string matching no member fails deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.NFEio.Client.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FlowStatus
    {
        CancelFailed,
        IssueFailed,
        Issued,
        Cancelled,
        PullFromCityHall,
        WaitingCalculateTaxes,
        WaitingDefineRpsNumber,
        WaitingSend,
        WaitingSendCancel,
        WaitingReturn,
        WaitingDownload,
    }
}
