/*
 * Full record of one signature: digest and certificate thumbprint as BinaryDataModel, plus
 * timestamp, IP address, position with accuracy, and client operating system.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Models
{
    public class SignatureInfoModel
    {
        #region Properties

        public BinaryDataModel SignatureDigest { get; set; }
        public BinaryDataModel CertificateThumbprint { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string IpAddress { get; set; }
        public PositionModel Position { get; set; }
        public OperatingSystems OS { get; set; }
        #endregion
    }
}
