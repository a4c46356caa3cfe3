using System;

namespace Melsano.Pki.Pkcs11 {
  /// <summary>
  /// An attribute that can be used to mark a property or field as printable
  /// via the <see cref="PrintableObject"/> class.
  /// </summary>
  public class PrintableAttribute : Attribute { }    
}
