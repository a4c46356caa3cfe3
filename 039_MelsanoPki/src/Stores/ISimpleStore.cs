/*
 * Byte-keyed store: Put saves content under an index, Get reads it back.
 */
namespace Melsano.Pki.Stores {
	public interface ISimpleStore {
		byte[] Get(byte[] index);
		void Put(byte[] index, byte[] content);
	}
}
