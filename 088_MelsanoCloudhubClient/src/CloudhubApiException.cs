using System;
using System.Net.Http;
using Melsano.Cloudhub.Api;
using Melsano.RestClient;

namespace Melsano.Cloudhub.Client
{
    /// <summary>
    /// Represents an error response from the Cloudhub API
    /// </summary>
    /// <seealso cref="Melsano.RestClient.RestException" />
    public class CloudhubApiException : RestException
    {
        /// <summary>
        /// Error model with the error details. For convenience, the inner values <see cref="CodeStr"/>, <see cref="Code"/>
        /// and <see cref="ErrorMessage"/> are also accessible as properties of this exception.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public ErrorModel Error { get; set; }

        /// <summary>
        /// The standard error code that identifies the error type. As a convenience, this value can also be checked from 
        /// <see cref="Error.CodeStr" />.
        /// </summary>
        public string CodeStr { get; private set; }

        /// <summary>
        /// The standard error code (enumeration) that identifies the error type. As a convenience, this value can also
        /// be checked from <see cref="Error.Code" />.
        /// </summary>
        public ErrorCodes Code { get; private set; }

        /// <summary>
        /// The error message. As a convenience, this value can also be checked from <see cref="Error.Message" />.
        /// </summary>
        public string ErrorMessage { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CloudhubApiException"/> class.
        /// </summary>
        /// <param name="verb">The HTTP verb represendint the action performed.</param>
        /// <param name="uri">The requested URI.</param>
        /// <param name="errorModel">The error model.</param>
        public CloudhubApiException(HttpMethod verb, Uri uri, ErrorModel errorModel)
            : base(formatMessage(errorModel), verb, uri, null)
        {
            // The three convenience properties copy values out of the model once, so later changes
            // to Error do not update them.
            this.CodeStr = errorModel.CodeStr;
            this.Code = errorModel.Code;
            this.ErrorMessage = errorModel.Message;
            this.Error = errorModel;
        }

        /// <summary>
        /// The message text depends on how ErrorModel formats itself as a string.
        /// </summary>
        private static string formatMessage(ErrorModel errorModel)
        {
            // Without an override of ToString in ErrorModel, this shows only the type name rather
            // than the code and message.
            return string.Format("Cloudhub API error {0}", errorModel);
        }
    }
}
