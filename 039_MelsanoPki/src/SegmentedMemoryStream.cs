using System.Collections.Generic;
using System.IO;

namespace Melsano.Pki
{
    /// <summary>
    /// A read-only stream over the given segments of a memory stream's buffer (e.g. the byte range
    /// of a PDF being signed).
    /// </summary>
    internal class SegmentedMemoryStream : SegmentedMemoryBuffer
    {
        public SegmentedMemoryStream(MemoryStream stream, List<BufferSegment> segments) : base(stream.GetBuffer(), 0, segments)
        {
        }
    }
}
