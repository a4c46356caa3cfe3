using System;
using System.Net.Http;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Exception representing a failure in calling TelreTo.
    /// </summary>
    public class TelreToExceptionV2 : TelreToException
    {
        /// <summary>
        /// TelreTo API error code.
        /// </summary>
        public ErrorCodesV2 ErrorCode { get; private set; }

        /// <summary>
        /// Textual description of the error.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Maps the V2 error to the base model so the base exception message and properties are
        /// filled in.
        /// </summary>
        private static ErrorModel castModel(ErrorModelV2 newModel)
        {
            return new ErrorModel
            {
                Code = newModel.CodeStr,
                Detail = newModel.Message,
                ValidationResults = newModel.ValidationResults,
            };
        }

        public TelreToExceptionV2(HttpMethod verb, Uri uri, ErrorModelV2 errorModel) :
            base(verb, uri, castModel(errorModel))
        {
            // Keeps the typed V2 code alongside the string code held by the base class.
            ErrorCode = errorModel.Code;
            ErrorMessage = errorModel.Message;
        }
    }
}
