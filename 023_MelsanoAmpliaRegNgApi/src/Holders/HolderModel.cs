/*
 * Extends holder info with the holder's file list and an IsPristine flag.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class HolderModel<TParams> : HolderInfoModel<TParams>
    {
        public List<HolderFileModel> Files { get; set; }
        public bool IsPristine { get; set; }
    }
}
