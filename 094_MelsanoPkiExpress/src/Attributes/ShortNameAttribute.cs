using Serilog;
using System;

namespace Melsano.PkiExpress.Attributes {

	/// <summary>
	/// Defines the switch short name for a command line parameter, overriding the name defined using coding conventions.
	/// </summary>
	class ShortNameAttribute : Attribute {

		/// <summary>
		/// Initializes a new instance of ShortNameAttribute class.
		/// </summary>
		/// <param name="shortName">The short form name.</param>
		public ShortNameAttribute(string shortName) {
			// The short name is stored as given; neither length nor uniqueness among switches is
			// checked here.
			ShortName = shortName;
		}

		/// <summary>
		/// Gets the short form name
		/// </summary>
		public string ShortName { get; private set; }

	}

}
