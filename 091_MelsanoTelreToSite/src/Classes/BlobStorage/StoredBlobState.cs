/*
 * Lifecycle states of a stored blob, each tagged with a one-letter code.
 */
using Melsano.DataAnnotations;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {

	public enum StoredBlobState {

		[Code("C")]
		Creating = 0,

		[Code("R")]
		Ready = 1,

		[Code("E")]
		Error = 2
	}
}
