/*
 * Region name and key pair read when the SNS client is built.
 */
namespace Melsano.Commons.SmsSender.AmazonSns
{
    public class AmazonSnsOptions
    {
        public string Region { get; set; }

        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }
    }
}
