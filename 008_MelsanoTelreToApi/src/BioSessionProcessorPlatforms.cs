using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api {
	/// <summary>
	/// The bio session processing platform.
	/// </summary>
	public enum BioSessionProcessorPlatforms {
		/// <summary>
		/// Platform is a generic web browser.
		/// </summary>
		[Code("WEB")]
		Web = 1,
		/// <summary>
		/// Platform is an Android device with a web browser.
		/// </summary>
		[Code("WAND")]
		WebAndroid = 2,
		/// <summary>
		/// Platform is an iOS device with a web browser.
		/// </summary>
		[Code("WIOS")]
		WebIos = 3,
	}
}
