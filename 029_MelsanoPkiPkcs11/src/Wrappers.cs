using System.Numerics;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Represents an object which can provide a <see cref="ToString"/> representation.
    /// </summary>
    public abstract class PrintableObject
    {
        /// <summary>
        /// ToString result, kept after the first call.
        /// </summary>
        private string printed;
        
        public override string ToString()
        {
            // An empty result is not kept and is recomputed on the next call.
            if (string.IsNullOrEmpty(printed))
            {
                printed = InternalUtil.ToString(this);    
            }
            return printed;
        }
    }
    
    /// <summary>
    /// Represents PKCS#11 token information.
    /// </summary>
    public class Pkcs11TokenInfo : PrintableObject
    {
        /// <summary>
        /// All values come from the info object given at construction. Newer token state needs a
        /// new instance.
        /// </summary>
        private ITokenInfo tokenInfo;

        /// <summary>
        /// Gets the token label.
        /// </summary>
        [PrintableAttribute]
        public string Label
        {
            get
            {
                var label = tokenInfo.Label;
                // Trailing null characters are removed. A null label passes through as null.
                return label == null ? null : InternalUtil.TrimEndNull(label);
            }
        }
        
        /// <summary>
        /// Gets the model.
        /// </summary>
        [PrintableAttribute]
        public string Model
        {
            get 
            {
                var model = tokenInfo.Model;
                return model == null ? null : InternalUtil.TrimEndNull(model);
            }
        }
        
        /// <summary>
        /// Gets the serial number.
        /// </summary>
        [PrintableAttribute]
        public string SerialNumber
        {
            get
            {
                // Returned untrimmed. Pkcs11Cache hashes this exact string, so changing it here
                // changes the cache directory names.
                return tokenInfo.SerialNumber;
            }
        }
        
        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        [PrintableAttribute]
        public string Manufacturer
        {
            get
            {
                var manufacturer = tokenInfo.ManufacturerId;
                return manufacturer == null ? null : InternalUtil.TrimEndNull(manufacturer);
            }
        }
        
        /// <summary>
        /// Gets a value that indicates whether login is required.
        /// </summary>
        [PrintableAttribute]
        public bool LoginRequired
        {
            get
            {
                return tokenInfo.TokenFlags.LoginRequired;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the token is initialized.
        /// </summary>
        [PrintableAttribute]
        public bool TokenInitialized
        {
            get
            {
                return tokenInfo.TokenFlags.TokenInitialized;
            }
        }
        
        /// <summary>
        /// Gets a value that indicates whether the PIN count is low.
        /// </summary>
        public bool UserPinCountLow
        {
            // The PIN state flags lack PrintableAttribute and are left out of ToString.
            get
            {
                return tokenInfo.TokenFlags.UserPinCountLow;
            }
        }
        
        /// <summary>
        /// Gets a value that indicates whether the final try is left.
        /// </summary>
        public bool UserPinFinalTry
        {
            get
            {
                return tokenInfo.TokenFlags.UserPinFinalTry;
            }
        }
        
        /// <summary>
        /// Gets a value that indicates whether the PIN is locked.
        /// </summary>
        public bool UserPinLocked
        {
            get
            {
                return tokenInfo.TokenFlags.UserPinLocked;
            }
        }
        
        internal Pkcs11TokenInfo(ITokenInfo tokenInfo)
        {
            this.tokenInfo = tokenInfo;
        }
    }

    /// <summary>
    /// Represents PKCS#11 slot information.
    /// </summary>
    public class Pkcs11SlotInfo : PrintableObject
    {
        private ISlot slot;
        /// <summary>
        /// Slot info is read from the slot on first property access, not at construction.
        /// </summary>
        private LazyLoadedValue _slotInfo;

        /// <summary>
        /// Gets the description.
        /// </summary>
        [PrintableAttribute]
        public string Description
        {
            get
            {
                var description = slotInfo.SlotDescription;
                return description == null ? null : InternalUtil.TrimEndNull(description);
            }
        }
        
        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        [PrintableAttribute]
        public string Manufacturer
        {
            get
            {
                var manufacturer = slotInfo.ManufacturerId;
                return manufacturer == null ? null : InternalUtil.TrimEndNull(manufacturer);
            }
        }
        
        /// <summary>
        /// Gets a value that indicates whether the token is present in the slot.
        /// </summary>
        [PrintableAttribute]
        public bool TokenPresent
        {
            get
            {
                return slotInfo.SlotFlags.TokenPresent;
            }
        }
        
        /// <summary>
        /// Gets a value that indicates whether the slot is a removable device.
        /// </summary>
        [PrintableAttribute]
        public bool RemovableDevice
        {
            get
            {
                return slotInfo.SlotFlags.RemovableDevice;
            }
        }

        private ISlotInfo slotInfo
        {
            get 
            { 
                return _slotInfo.GetValue(() => slot.GetSlotInfo(), true);
            }
        }

        internal Pkcs11SlotInfo(ISlot slot)
        {
            // No call to the slot is made here.
            this.slot = slot;
        }
    }
}
