/*
 * Lets an iTextSharp PDF array be walked with foreach or LINQ as typed PdfObject items. The
 * constructors pass straight to the base array, and GetInstance wraps an existing array. The
 * generic enumerator walks a snapshot list built from the base's internal arrayList, while the
 * non-generic one walks arrayList directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza
{
    class ZPdfArray : PdfArray, IEnumerable<PdfObject>
    {
        //
        // Constructors
        //
        public ZPdfArray()
        {
        }

        public ZPdfArray(PdfObject obj)
            : base(obj)
        {
        }

        public ZPdfArray(float[] values)
            : base(values)
        {
        }

        public ZPdfArray(int[] values)
            : base(values)
        {
        }

        public ZPdfArray(System.Collections.Generic.List<PdfObject> arrayList)
            : base(arrayList)
        {
        }

        public ZPdfArray(PdfArray array)
            : base(array)
        {
        }

        //
        // Static Methods
        //
        public static ZPdfArray GetInstance(PdfArray obj)
        {
            // A null input gives null rather than an empty wrapper, so callers must check the
            // result.
            return obj == null ? null : new ZPdfArray(obj);
        }

        //
        // Methods
        //
        public IEnumerator<PdfObject> GetEnumerator()
        {
            // ToList copies the items, so adding to or removing from the array while a foreach
            // runs does not break that loop.
            var list = arrayList.Cast<PdfObject>().ToList();
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Unlike the generic enumerator, this enumerates the live list, so changing the array
            // during enumeration can throw.
            return arrayList.GetEnumerator();
        }

        public static List<PdfObject> ToEnumerable(PdfArray array)
        {
            // Works on any PdfArray through its public ArrayList, so it needs no ZPdfArray
            // wrapper; the result is a separate list.
            return array.ArrayList.Cast<PdfObject>().ToList();
        }
    }
}
