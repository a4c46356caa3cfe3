using Serilog;
using System;

namespace Melsano.PkiExpress.Attributes {
	/// <summary>
	/// Defines the setting name for a command line switch, overriding the name defined using coding conventions.
	/// </summary>
	class SettingNameAttribute : Attribute {

		/// <summary>
		/// Initializes a new instance of SettingNameAttribute class.
		/// </summary>
		/// <param name="name">The long form setting name.</param>
		public SettingNameAttribute(string name) {
			// The name is stored as given, without validation; an empty or duplicate name is not
			// rejected here.
			Name = name;
		}

		/// <summary>
		/// Gets the long form setting name
		/// </summary>
		public string Name { get; private set; }

	}

}
