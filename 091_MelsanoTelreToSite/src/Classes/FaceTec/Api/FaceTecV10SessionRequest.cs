/*
 * Carries an SDK request blob together with the launch info id it belongs to.
 */
using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api
{
    public class FaceTecV10SessionRequest
    {
        public byte[] RequestBlob { get; set; }
        public Guid LaunchInfoId { get; set; }
    }
}
