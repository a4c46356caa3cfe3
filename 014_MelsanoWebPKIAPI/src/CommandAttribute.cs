/*
 * Attribute for marking commands, carrying whether a license must be verified and the product
 * level they are restricted to.
 */
using System;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API {
   public class CommandAttribute : Attribute {
      private bool _readLicense;
      private ProductLevels _restrictedToProductLevel;

      /// <summary>
      /// Defaults are no license check and restriction to ProductLevels.Signer, unless set where
      /// the attribute is applied.
      /// </summary>
      public CommandAttribute() {
         this.VerifyLicense = false;
         this.RestrictedToProductLevel = ProductLevels.Signer;
      }

      public bool VerifyLicense {
         get {
            return _readLicense;
         }
         set {
            _readLicense = value;
         }
      }

      public ProductLevels RestrictedToProductLevel {
         get {
            return _restrictedToProductLevel;
         }
         set {
            _restrictedToProductLevel = value;
         }
      }
   }
}
