/*
 * Pairs keys with PDF indirect references in a list kept in insertion order, so callers can look
 * up the reference already made for a key, or test whether a reference is already recorded, by
 * linear search.
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza
{
    /// <summary>
    /// Simple object cache which allows creating indirect references inside a list
    /// </summary>
    internal class Container<T>
    {
        public T Key;
        public PdfIndirectReference IRef;
        public Container(T _Key, PdfIndirectReference _IRef)
        {
            Key = _Key;
            IRef = _IRef;
        }
    }

    internal class RefContainers<T>
    {
        private List<Container<T>> _Container;

        public RefContainers()
        {
            _Container = new List<Container<T>>();
        }

        public void Add(T Key, PdfIndirectReference IRef)
        {
            // Duplicate keys are not rejected; ContainsKey returns the first one added.
            _Container.Add(new Container<T>(Key, IRef));
        }

        public Boolean ContainsKey(T Key, out PdfIndirectReference IRef)
        {
            // Set before the loop so that a miss hands back null together with false.
            IRef = null;
            foreach (Container<T> c in _Container)
            {
                if (c.Key.Equals(Key))
                {
                    IRef = c.IRef;
                    return true;
                }
            }
            return false;
        }

        public Boolean ContainsRef(PdfIndirectReference IRef)
        {
            foreach (Container<T> c in _Container)
            {
                // Compares object number and generation, so a separate reference object pointing
                // at the same PDF object still matches.
                if(c.IRef.Generation == IRef.Generation && c.IRef.Number == IRef.Number)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
