using System;

namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// Error data sent to the web page. Message and Complete may hold sensitive detail; UserMessage
	/// is meant to be displayed.
	/// </summary>
	public class ExceptionModel {
		/// <summary>
		/// The exception message without the sensible information. (e.g, smartcard PIN) To be exposed to the user,
		/// when Code is native_sensitive_information
		/// </summary>
		public string UserMessage { get; set; }

		/// <summary>
		/// The exception message. Could contain sensitive information, so it should not be exposed.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// The complete exception. It will be the result of the exception's ToString(). Could contain sensitive information, so
		/// it should not be exposed.
		/// </summary>
		public string Complete { get; set; }

		/// <summary>
		/// Where the exception happened. Possible values are native and js.
		/// </summary>
		public string Origin { get; set; }

		/// <summary>
		/// The error code. This should be the <see cref="Code"/> from <see cref="WebPkiException"/>, if such exception
		/// occurred.
		/// </summary>
		public string Code { get; set; }

        public static ExceptionModel Create(Exception ex)
        {
			var m = new ExceptionModel();
			// For sensitive exceptions, the sanitized text goes into Message, so the raw text does
			// not reach the page through that field; Complete still holds ToString().
			if (ex is SensitiveInformationException) {
				m.Message = ((SensitiveInformationException)ex).UserMessage;
			}
			else {
				m.Message = ex.Message;
			}

			var wpe = ex as WebPkiException;
			if (wpe != null) { 
				// Codes are sent in snake case; a code without a mapping becomes the snake-case
				// form of Undefined.
				m.Code = Util.ToSnakeCase(((WebPkiException)ex).Code.ToString());
				m.UserMessage = ((WebPkiException)ex).UserMessage;
			} else {
				m.Code = Util.ToSnakeCase(ErrorCodes.Undefined.ToString());
			}
			m.Complete = ex.ToString();
			m.Origin = "native";

			return m;
		}
	}
}
