/*
 * Non-generic set contract over ICollection that adds single and bulk add and remove members plus
 * emptiness and mutability queries.
 */
using System.Collections;

namespace BC.Utilities.Collections {

internal interface ISet : ICollection, IEnumerable {
    void Add(object o);
    void AddAll(IEnumerable e);
    void Clear();
    bool Contains(object o);
    bool IsEmpty { get; }
    bool IsFixedSize { get; }
    bool IsReadOnly { get; }
    void Remove(object o);
    void RemoveAll(IEnumerable e);
}
}
