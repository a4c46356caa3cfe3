/*
 * Exception for a Tigo reply whose message is not "success"; it copies the reply's fields and puts
 * the reply JSON into Message.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.Tigo
{
    public class TigoException : Exception
    {
        public string ResponseMessage { get; }
        public string Code { get; }
        public string Detail { get; }

        /// <summary>
        /// The whole response is re-serialized into the message text, so id and detail show up in
        /// logs as well.
        /// </summary>
        internal TigoException(TigoResponse response)
            : base("Tigo response message does not indicate success: " + JsonConvert.SerializeObject(response))
        {
            ResponseMessage = response.Message;
            Code = response.Code;
            Detail = response.Detail;
        }
    }
}
