/*
 * Wraps an ArrayList as an XmlNodeList that can also be edited through IList, so node sets can be
 * built up and then passed wherever an XmlNodeList is expected. Every member delegates to the
 * private list. The three write paths are Add, Insert and the indexer setter. Each rejects
 * anything that is not an XmlNode, null included, so the cast in Item never fails.
 */
using System;
using System.Collections;
using System.Xml;

namespace Melsano.Pki.Xml {

	/// <summary>
	/// Implements XmlNodeList whose items come from an ArrayList that's underneath it.
	/// </summary>
	internal class CanonicalXmlNodeList : XmlNodeList, IList {
		// space in which the nodes are stored
		private readonly ArrayList _octable;

		//set up the space in which the nodes are stored
		internal CanonicalXmlNodeList() {
			_octable = new ArrayList();
		}

		// overload that simply delegates to the Item property
		public override XmlNode Item(int index) {
			// An out-of-range index reaches the ArrayList, which throws
			// ArgumentOutOfRangeException.
			return (XmlNode) _octable[index];
		}

		// overload that delegates to the underlying array
		public override IEnumerator GetEnumerator() {
			return _octable.GetEnumerator();
		}

		// Returns the effective number of nodes in the nodelist
		public override int Count {
			get { return _octable.Count; }
		}

		// IList Members

		public int Add(object value) {
			if (!(value is XmlNode)) throw new ArgumentException("O argumento value precisa ser XmlNode", "value");
			// Returns the position the node was appended at, for example 0 after the first Add on
			// an empty list.
			return _octable.Add(value);
		}

		public void Clear() {
			_octable.Clear();
		}

		public bool Contains(object value) {
			return _octable.Contains(value);
		}

		public int IndexOf(object value) {
			return _octable.IndexOf(value);
		}


		public void Insert(int index, object value) {
			if (!(value is XmlNode)) throw new ArgumentException("O argumento value precisa ser XmlNode", "value");
			_octable.Insert(index, value);
		}

		public void Remove(object value) {
			_octable.Remove(value);
		}

		public void RemoveAt(int index) {
			_octable.RemoveAt(index);
		}

		public bool IsFixedSize {
			// A newly created ArrayList is neither fixed-size nor read-only, so this and
			// IsReadOnly report false and every write member works.
			get { return _octable.IsFixedSize; }
		}

		public bool IsReadOnly {
			get { return _octable.IsReadOnly; }
		}

		object IList.this[int index] {
			get { return _octable[index]; }
			set {
				if (!(value is XmlNode)) throw new ArgumentException("O argumento value precisa ser XmlNode", "value");
				_octable[index] = value;
			}
		}

		// ICollection Members

		public void CopyTo(Array array, int index) {
			_octable.CopyTo(array, index);
		}

		public object SyncRoot {
			get { return _octable.SyncRoot; }
		}

		public bool IsSynchronized {
			get { return _octable.IsSynchronized; }
		}

	}
}
