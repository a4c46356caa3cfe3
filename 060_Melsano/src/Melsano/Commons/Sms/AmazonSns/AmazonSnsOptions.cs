/*
 * Holds the AWS region name and the access key pair used to build the SNS client.
 */
namespace Melsano.Commons.Sms.AmazonSns
{
    public class AmazonSnsOptions
    {
        public string Region { get; set; }

        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }
    }
}
