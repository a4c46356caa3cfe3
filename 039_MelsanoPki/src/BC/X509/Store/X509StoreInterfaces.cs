/*
 * Selector and store contracts: a store is asked for matches through a cloneable selector.
 */
using System;
using System.Collections;

namespace BC.X509.Store {

internal interface IX509Selector : ICloneable {
    bool Match(object obj);
}

internal interface IX509Store {
    ICollection GetMatches(IX509Selector selector);
}
}
