/*
 * Video identification record: the recording and report files, the session id, a HasData flag and
 * whether criteria acceptance was waived.
 */
using Melsano.Amplia.Api;
using Melsano.Spa.Api;
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class VideoIdentificationModel
    {
        public FileModel File { get; set; }
        public FileModel Report { get; set; }
        public Guid SessionId { get; set; }
        public bool HasData { get; set; }
        
        public bool WaivedCriteriaAcceptance { get; set; }
    }
}
