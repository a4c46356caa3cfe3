/*
 * Holds a fixed offset and count, set once in the constructor and read back through properties.
 */
using System;
using System.Linq;

namespace Melsano.Pki
{
    internal class BufferSegment
    {
        private readonly int _offset;
        private readonly int _count;

        public BufferSegment(int offset, int count)
        {
            this._offset = offset;
            this._count = count;
        }

        public int Offset
        {
            get { return this._offset; }
        }

        public int Count
        {
            get { return this._count; }
        }

        public override string ToString()
        {
            // Count is shown under the label size, so offset 4 and count 10 print as (offset=4,
            // size=10).
            return String.Format("(offset={0}, size={1})", this.Offset, this.Count);
        }
    }
}
