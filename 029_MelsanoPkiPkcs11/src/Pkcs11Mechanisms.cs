using System;
using System.Collections.Generic;
using System.Linq;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.Common;

namespace Melsano.Pki.Pkcs11 {
  /// <summary>
  /// Lists a PKCS#11 device's supported mechanisms.
  ///
  /// An instance of this class contains a list of supported mechanisms by
  /// the PKCS#11 device. A PKCS#11 device stores the capabilities of itself,
  /// given by the device's manufacturer. A mechanism is the defition of the
  /// capability.
  ///
  /// For example: A PKCS#11 device can have an internal RSA key storage and
  /// sign method (RSA is the name of the mechanism for signing, since RSA is a
  /// known public algorithm); by contrast, the same device can have only
  /// symmetric encryption capabilities with the algorithms DES or DES3, for example.
  /// Device manufacturers or vendors can create their own mechanisms, but
  /// there are mechanisms known as "Official Mechanisms" that most devices
  /// implement.
  /// </summary>
  public class Pkcs11Mechanisms : PrintableObject {

    private ISlot slot;

    /// <summary>
    /// Gets whether the device has the RSA key pair generation mechanism. RSA key pairs can be generated with the device.
    /// </summary>
    [Printable]
    public bool RsaGenerateKeyPair { get; private set; }

    /// <summary>
    /// Gets the minimum key size for a RSA key pair generation. If Pkcs11Mechanisms.RsaGenerateKeyPair is false, value has no meaning.
    /// </summary>
    [Printable]
    public int RsaMinKeySize { get; private set; }

    /// <summary>
    /// Gets the maximum key size for a RSA key pair generation. If Pkcs11Mechanisms.RsaGenerateKeyPair is false, value has no meaning.
    /// </summary>
    [Printable]
    public int RsaMaxKeySize { get; private set; }

    /// <summary>
    /// Gets whether the device has the RSA signing mechanism. A RSA digest can be signed by the device.
    /// </summary>
    [Printable]
    public bool RsaSign { get; private set; }

    /// <summary>
    /// Gets whether the device has the AES key generation mechanism. AES keys can be generated with the device.
    /// </summary>
    [Printable]
    public bool AesGenerateKey { get; private set; }

    /// <summary>
    /// Gets whether the device has the AES encryption/decryption mechanism. AES encryption and decryption can be performed with the device.
    /// </summary>
    [Printable]
    public bool AesEncryptDecrypt { get; private set; }

    internal List<CKM> MechanismsList { get; private set; }

    /// <summary>
    /// Unlike the cached list, this asks the device on every call through the slot kept from
    /// construction.
    /// </summary>
    internal IMechanismInfo GetMechanismInfo(CKM ckm){
        return slot.GetMechanismInfo(ckm);
    }

    internal Pkcs11Mechanisms(ISlot slot) {
      this.slot = slot;
      // The mechanism list is read once here; the flags below are fixed at construction and do not
      // follow later changes on the device.
      this.MechanismsList = slot.GetMechanismList();
      // Each flag tests one exact mechanism, so a device offering only a related variant (for
      // example another RSA padding or AES mode) still reports false.
      if (this.MechanismsList.Contains(CKM.CKM_RSA_PKCS)) {
        this.RsaSign = true;
      }
      if (this.MechanismsList.Contains(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN)) {
        this.RsaGenerateKeyPair = true;
        // The key size range is queried only when the pair generation mechanism is listed, so both
        // sizes stay 0 when RsaGenerateKeyPair is false.
        var rsaGetInfo = slot.GetMechanismInfo(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN);
        // MinKeySize and MaxKeySize come back unsigned; the cast wraps any value above
        // int.MaxValue to a negative number instead of throwing, unless the build checks
        // arithmetic.
        this.RsaMinKeySize = (int)rsaGetInfo.MinKeySize;
        this.RsaMaxKeySize = (int)rsaGetInfo.MaxKeySize;
      }
      if (this.MechanismsList.Contains(CKM.CKM_AES_KEY_GEN)) {
        this.AesGenerateKey = true;
      }
      if (this.MechanismsList.Contains(CKM.CKM_AES_CBC_PAD)) {
        this.AesEncryptDecrypt = true;
      }
    }
      
      
  }
}
