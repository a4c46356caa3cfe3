using Serilog;
using System;

namespace Melsano.PkiExpress.Attributes {

	/// <summary>
	/// Defines the switch long name for a command line parameter, overriding the name defined using coding conventions.
	/// </summary>
	class LongNameAttribute : Attribute {

		/// <summary>
		/// Initializes a new instance of LongNameAttribute class.
		/// </summary>
		/// <param name="shortName">The name of the parameter.</param>
		public LongNameAttribute(string shortName) {
			// The argument is stored as the long form name, whatever its parameter is called.
			LongName = shortName;
		}

		/// <summary>
		/// Gets the long form name
		/// </summary>
		public string LongName { get; private set; }

	}

}
