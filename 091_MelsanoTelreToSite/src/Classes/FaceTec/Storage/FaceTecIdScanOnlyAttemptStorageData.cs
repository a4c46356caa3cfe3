/*
 * Same fields and version 1 as FaceTecIdScanAttemptStorageData, under a separate type name.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Newtonsoft.Json;
using System.IO.Compression;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public class FaceTecIdScanOnlyAttemptStorageData : FaceTecIdScanAttemptStorageData
    {
    }
}
