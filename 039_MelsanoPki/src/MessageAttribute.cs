/*
 * An attribute that carries a single message string in a settable Message property.
 */
using System;
using System.Resources;

namespace Melsano.Pki {
	internal class MessageAttribute : System.Attribute {

		private string _message;

		public MessageAttribute(string message) {
			this.Message = message;
		}

		public string Message {
			get {
				return _message;
			}
			set {
				_message = value;
			}
		}

	}

}
