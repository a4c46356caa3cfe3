/*
 * Extends ID-scan storage with a match level, an optional face-map age group integer and an
 * optional NFC-to-face-map match level.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Newtonsoft.Json;
using System.IO.Compression;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public class FaceTecMatch3d2dIdScanAttemptStorageData : FaceTecIdScanAttemptStorageData
    {
        public int MatchLevel { get; set; }
        public int? FaceMapAgeV2GroupEnumInt { get; set; }
        public int? MatchLevelNFCToFaceMap { get; set; }
    }
}
