using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPkiCore.Store.Internal.Mac
{

    /// <summary>
    /// P/Invoke layer over the native keychain library. Every native call returns an int status;
    /// zero is success, and any other value is turned into a WebPkiException by checkResult. Item
    /// handles come from LoadKeychain and are passed back unchanged to the other calls. The caller
    /// then passes the Context to ReleaseKeychain when it is done with those handles.
    /// </summary>
    public static class MacKeychainInterop
    {
        /// <summary>
        /// The bare file name is resolved by the runtime's native library probing, so the dylib has
        /// to be somewhere the loader searches, for example next to the app's assemblies.
        /// </summary>
        const string libName = "libMacKeychainStore.dylib";

        /// <summary>
        /// Decrypt sends the member name as an ANSI string, not the numeric value, so the native
        /// side matches on the text. Renaming a member changes what reaches the library, while
        /// reordering the members does not.
        /// </summary>
        public enum PaddingAlgorithms
        {
            RSAEncryptionPkcs1,
            RSAEncryptionOaepSHA1,
            RSAEncryptionOaepSHA256,
            RSAEncryptionOaepSHA384,
            RSAEncryptionOaepSHA512
        }

        /// <summary>
        /// These are the library's own status codes, 0 to 3. Values outside this range are read as
        /// OSStatus codes from the Security framework. The order matters, because checkResult casts
        /// the raw int to this enum, so Success must stay 0.
        /// </summary>
        enum ReturnCodes
        {
            /// <summary>
            /// The operation was successful
            /// </summary>
            Success,

            /// <summary>
            /// The alocation buffer is insufficient
            /// </summary>
            ShortBuffer,

            /// <summary>
            /// Unsupported digest/key/padding algorithm
            /// </summary>
            AlgorithmNotSupported,

            /// <summary>
            /// Internal error, most probably some cryptographic operation failed
            /// </summary>
            InternalError
        }


        [DllImport(libName)]
        private static extern int hello();

        /// <summary>
        /// On success kHandle owns the loaded keychain, and pItems points at itemsCount native item
        /// handles.
        /// </summary>
        [DllImport(libName)]
        private static extern int loadKeychain(out nint kHandle, out nint pItems, out int itemsCount);

        [DllImport(libName)]
        private static extern int releaseKeychain(nint kHandle);

        [DllImport(libName)]
        private static extern int getCertificateSize(nint iHandle, out int size);

        /// <summary>
        /// The caller allocates the buffer, using the size from getCertificateSize, and size
        /// returns the number of bytes actually written.
        /// </summary>
        [DllImport(libName)]
        private static extern int getCertificate(nint iHandle, nint buffer, out int size);

        [DllImport(libName)]
        private static extern int removeItem(nint iHandle);


        /// <summary>
        /// Both OIDs are passed as null-terminated ANSI strings in dotted form. On return
        /// signatureLength holds the number of bytes written into signature.
        /// </summary>
        [DllImport(libName)]
        private static extern int signDigest(
            nint iHandle,
            [MarshalAs (UnmanagedType.LPStr)] string keyAlgorithmOid,
            [MarshalAs (UnmanagedType.LPStr)] string digestAlgorithmOid,
             nint hash,
             int hashLength,
             nint signature,
             out int signatureLength);

        /// <summary>
        /// digestInfo is the input that gets signed as given, without a further hash by this layer.
        /// </summary>
        [DllImport(libName)]
        private static extern int signRaw(
            nint iHandle,
             nint digestInfo,
             int digestInfoLength,
             nint signature,
             out int signatureLength);

        /// <summary>
        /// padding carries the name of a PaddingAlgorithms member, for example
        /// "RSAEncryptionOaepSHA256".
        /// </summary>
        [DllImport(libName)]
        private static extern int decrypt(
            nint iHandle,
            [MarshalAs (UnmanagedType.LPStr)] string padding,
             nint data,
             int dataLength,
             nint decrypted,
             out int decryptedLength);


        /// <summary>
        /// Opens the keychain and copies out the item handle list. The returned Context has to be
        /// passed to ReleaseKeychain later.
        /// </summary>
        public static Context LoadKeychain()
        {
            int result = loadKeychain(out var kHandle, out var pItems, out var itensCount);
            // Status is checked before pItems is touched, so a failed load never reads through an
            // output pointer that may not be set.
            checkResult("loadKeychain", result);

            // A zero count gives an empty array, and Marshal.Copy then copies nothing. A negative
            // count would throw here.
            var itemsArray = new nint[itensCount];
            // The handles are copied into a managed array so that the item list can be used in
            // managed code without reading native memory again. The handle values themselves are
            // unchanged, so they stay tied to the keychain until it is released.
            Marshal.Copy(pItems, itemsArray, 0, itemsArray.Length);

            return new Context(kHandle, itemsArray);
        }

        /// <summary>
        /// After this call, the item handles in the context are not used again by this class.
        /// </summary>
        public static void ReleaseKeychain(Context context)
        {
            checkResult("releaseKeychain", releaseKeychain(context.KeychainHandle));
        }

        /// <summary>
        /// This is a two-step read: first the size query, then a buffer of exactly that size is
        /// filled. The returned array holds the bytes the library reports, for example a 1,200-byte
        /// certificate gives a 1,200-byte array.
        /// </summary>
        public static byte[] ReadCertificate(nint iHandle)
        {
            int certSize;
            int result = getCertificateSize(iHandle, out certSize);
            checkResult("getCertificateSize", result);

            // The allocation size comes from the native size query. If that size turned out to be
            // negative, AllocHGlobal would throw before getCertificate is called.
            var pcert = Marshal.AllocHGlobal(certSize);
            try
            {
                result = getCertificate(iHandle, pcert, out certSize);
                checkResult("getCertificate", result);
                // Only the reported length is copied, and this has to happen before the finally
                // block frees pcert.
                return readBuffer(pcert, certSize);
            }
            finally
            {
                Marshal.FreeHGlobal(pcert);
            }
        }


        /// <summary>
        /// Removes the item from the keychain through the native library.
        /// </summary>
        public static void RemoveItem(nint iHandle)
        {
            int result = removeItem(iHandle);
            checkResult("removeItem", result);
        }

        /// <summary>
        /// Signs a precomputed hash. The key and digest OIDs tell the native side how to wrap and
        /// sign it. The result is a new array as long as the length the library reports.
        /// </summary>
        public static byte[] SignDigest(nint iHandle, string keyAlgorithmOid, string digestAlgorithmOid, byte[] digestValue)
        {
            // The output buffer is a fixed 2048 bytes, and the same value is passed to the library
            // as the starting length. For example, an RSA-4096 signature is 512 bytes and fits;
            // the library writes back the real length.
            var signatureLength = 2048;
            var pSignature = Marshal.AllocHGlobal(signatureLength);
            // The digest is copied to unmanaged memory because the native signature takes a raw
            // pointer. Both buffers are freed in the finally block, whether the call succeeds or
            // throws.
            var pHash = allocAndCopy(digestValue);
            try
            {
                int result = signDigest(iHandle, keyAlgorithmOid, digestAlgorithmOid, pHash, digestValue.Length, pSignature, out signatureLength);
                checkResult("signDigest", result);

                // readBuffer must run before the finally block frees pSignature.
                return readBuffer(pSignature, signatureLength);
            }
            finally
            {
                Marshal.FreeHGlobal(pSignature);
                Marshal.FreeHGlobal(pHash);
            }
        }


        /// <summary>
        /// Signs caller-supplied data through signRaw. It uses the same fixed 2048-byte output
        /// buffer and the same allocate, copy and free pattern as SignDigest.
        /// </summary>
        public static byte[] SignRaw(nint iHandle, byte[] digestInfo)
        {
            var signatureLength = 2048;
            var pSignature = Marshal.AllocHGlobal(signatureLength);
            var pHash = allocAndCopy(digestInfo);
            try
            {
                int result = signRaw(iHandle, pHash, digestInfo.Length, pSignature, out signatureLength);
                checkResult("signRaw", result);

                return readBuffer(pSignature, signatureLength);
            }
            finally
            {
                Marshal.FreeHGlobal(pSignature);
                Marshal.FreeHGlobal(pHash);
            }
        }

        /// <summary>
        /// Decrypts data with the item's private key, using the padding given by name. The output
        /// is capped by the fixed 2048-byte buffer.
        /// </summary>
        public static byte[] Decrypt(nint iHandle, PaddingAlgorithms padding, byte[] data)
        {
            int decryptedLength = 2048;
            var pDecrypted = Marshal.AllocHGlobal(decryptedLength);
            var pData = allocAndCopy(data);
            try
            {
                // ToString turns the enum value into its member name.
                // PaddingAlgorithms.RSAEncryptionPkcs1, for example, is sent as
                // "RSAEncryptionPkcs1".
                int result = decrypt(iHandle, padding.ToString(), pData, data.Length, pDecrypted, out decryptedLength);
                checkResult("decrypt", result);

                return readBuffer(pDecrypted, decryptedLength);
            }
            finally
            {
                Marshal.FreeHGlobal(pDecrypted);
                Marshal.FreeHGlobal(pData);
            }
        }

        /// <summary>
        /// Maps a native status to an exception. The values 1 to 3 are the library's own codes.
        /// Known negative values are reported with their OSStatus name and description. Any other
        /// value falls through to the ReturnCodes message.
        /// </summary>
        private static void checkResult(string op, int result, Context context = null)
        {
            // The cast never fails, even for undefined values. An unknown code such as -12345
            // comes out as the number itself when rCode is formatted in the final message.
            var rCode = (ReturnCodes)result;
            if (rCode == ReturnCodes.Success)
                return;

            // OSStatus is looked up first, so a Security framework code is reported with its
            // description and name. For example, -128 gives "User canceled the operation.
            // (errSecUserCanceled)".
            var hasOSStatus = osStatusItems.TryGetValue(result, out var OSStatusItem);
            if (hasOSStatus)
                throw new WebPkiException($"Error on keychain {op}: {OSStatusItem.Description} ({OSStatusItem.Status})", ErrorCodes.MacOSKeychainError);
            
            throw new WebPkiException($"Error on keychain {op}: {rCode}", ErrorCodes.MacOSKeychainError);
        }

        /// <summary>
        /// Allocates exactly buffer.Length bytes and copies the array into them. The caller owns
        /// the returned pointer and must free it with FreeHGlobal. A null buffer throws before
        /// anything is allocated.
        /// </summary>
        private static nint allocAndCopy(byte[] buffer)
        {
            var unmanaged = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, unmanaged, buffer.Length);
            return unmanaged;
        }

        /// <summary>
        /// Copies size bytes out of native memory into a new managed array, so the result stays
        /// valid after the native buffer is freed.
        /// </summary>
        private static byte[] readBuffer(nint pBuffer, int size)
        {
            var buffer = new byte[size];
            Marshal.Copy(pBuffer, buffer, 0, size);
            return buffer;
        }


        /// <summary>
        /// Holds the keychain handle together with the item handles loaded with it. The item
        /// handles are only used while that keychain has not been released.
        /// </summary>
        public class Context
        {

            public nint KeychainHandle { get; }

            public nint[] ItemsHandle { get; }

            public Context(nint kHandle, nint[] iHandles)
            {
                this.KeychainHandle = kHandle;
                this.ItemsHandle = iHandles;
            }
            

        }

        /// <summary>
        /// This is filled lazily on first use. There is no locking, so two threads racing at first
        /// use can each build the dictionary, and the last one assigned wins. Both copies have the
        /// same content.
        /// </summary>
        static Dictionary<int, OSStatusItem> _osStatusItems;

        /// <summary>
        /// Building the table uses reflection over every OSStatus member, so it is done once and
        /// then cached.
        /// </summary>
        static Dictionary<int, OSStatusItem> osStatusItems => _osStatusItems ?? (_osStatusItems = createStatusItems());

        /// <summary>
        /// Builds a table from status code to the enum member and its Description text. Every
        /// OSStatus member must carry a DescriptionAttribute, otherwise the [0] index throws.
        /// Dictionary.Add would also throw if two members shared a numeric value.
        /// </summary>
        static Dictionary<int, OSStatusItem> createStatusItems()
        {
            var dict = new Dictionary<int, OSStatusItem>();
            var enumType = typeof(OSStatus);
            foreach (var enumItem in Enum.GetValues(enumType))
            {
                // GetMember looks the member up by name. Enum.GetValues returns each distinct
                // value, so each member name gives exactly one MemberInfo.
                var memberInfo = enumType.GetMember(enumItem.ToString());
                var attrib = (DescriptionAttribute)memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0];
                var statusItem = new OSStatusItem()
                {
                    Status = (OSStatus)enumItem,
                    Description = attrib.Description
                };
                dict.Add((int)enumItem, statusItem);
            }
            return dict;
        }

        /// <summary>
        /// Pairs a status value with its readable text for use in error messages.
        /// </summary>
        class OSStatusItem
        {
            public OSStatus Status { get; set; }

            public string Description { get; set; }
        }

        /// <summary>
        /// Security framework OSStatus codes, each with a readable Description. Values must be
        /// unique across the enum, and each member needs a Description attribute, because
        /// createStatusItems depends on both. errSecSuccess = 0 shares its value with
        /// ReturnCodes.Success, so checkResult returns before it ever looks up this entry.
        /// </summary>
        enum OSStatus
        {
            #region some code taked from https://opensource.apple.com/source/Security/Security-57337.20.44/OSX/libsecurity_base/lib/SecBase.h.auto.html

            [Description("No error.")]
            errSecSuccess = 0,      

            [Description("Function or operation not implemented.")]
            errSecUnimplemented = -4,   //    /* "Function or operation not implemented." */

            [Description("The disk is full.")]
            errSecDiskFull = -34,

            [Description("I/O error.")]
            errSecIO = -36,           //        /* "I/O error (bummers)" */

            [Description("File already open with write permission.")]
            errSecOpWr = -49,         //        /* "file already open with with write permission" */

            [Description("One or more parameters passed to a function were not valid.")]
            errSecParam = -50,        //        /* "one or more parameters passed to a function where not valid." */

            [Description("Write permissions error.")]
            errSecWrPerm = -61,       //        /* "write permissions error" */
            [Description("Failed to allocate memory.")]
            errSecAllocate = -108,    //        /* "failed to allocate memory." */
            [Description("User canceled the operation.")]
            errSecUserCanceled = -128,    //    /* "User canceled the operation." */
            [Description("Bad parameter or invalid state for operation.")]
            errSecBadReq = -909,          //    /* "Bad parameter or invalid state for operation." */
            /// <summary>
            /// Entries marked "No details" still need the attribute, so the message shows the
            /// placeholder text followed by the member name.
            /// </summary>
            [Description("No details")]
            errSecInternalComponent = -2070,
            [Description("No details")]
            errSecCoreFoundationUnknown = -4960,
            [Description("A required entitlement isn't present.")]
            errSecMissingEntitlement = -34018,      //        /* " A required entitlement isn't present." */
            [Description("Client is restricted and is not permitted to perform this operation.")]
            errSecRestrictedAPI = -34020,           //        /* "Client is restricted and is not permitted to perform this operation." */


            /// <summary>
            /// From here on the codes are grouped by range rather than sorted strictly. The order
            /// does not matter, because lookup goes through the dictionary by value.
            /// </summary>
            [Description("No keychain is available. You may need to restart your computer.")]
            errSecNotAvailable = -25291,  //        /* "No keychain is available. You may need to restart your computer." */
            [Description("This keychain cannot be modified.")]
            errSecReadOnly = -25292,      //        /* "This keychain cannot be modified." */
            [Description("The user name or passphrase you entered is not correct.")]
            errSecAuthFailed = -25293,    //        /* "The user name or passphrase you entered is not correct." */
            [Description("The specified keychain could not be found.")]
            errSecNoSuchKeychain = -25294,        //        /* "The specified keychain could not be found." */
            [Description("The specified keychain is not a valid keychain file.")]
            errSecInvalidKeychain = -25295,       //        /* "The specified keychain is not a valid keychain file." */
            [Description("A keychain with the same name already exists.")]
            errSecDuplicateKeychain = -25296,     //        /* "A keychain with the same name already exists." */
            [Description("The specified callback function is already installed.")]
            errSecDuplicateCallback = -25297,     //        /* "The specified callback function is already installed." */
            [Description("The specified callback function is not valid.")]
            errSecInvalidCallback = -25298,       //        /* "The specified callback function is not valid." */
            [Description("The specified item already exists in the keychain.")]
            errSecDuplicateItem = -25299,         //        /* "The specified item already exists in the keychain." */
            [Description("The specified item could not be found in the keychain.")]
            errSecItemNotFound = -25300,          //        /* "The specified item could not be found in the keychain." */
            [Description("There is not enough memory available to use the specified item.")]
            errSecBufferTooSmall = -25301,        //        /* "There is not enough memory available to use the specified item." */
            [Description("This item contains information which is too large or in a format that cannot be displayed.")]
            errSecDataTooLarge = -25302,  //        /* "This item contains information which is too large or in a format that cannot be displayed." */
            [Description("The specified attribute does not exist.")]
            errSecNoSuchAttr = -25303,            //        /* "The specified attribute does not exist." */
            [Description("The specified item is no longer valid. It may have been deleted from the keychain.")]
            errSecInvalidItemRef = -25304,        //        /* "The specified item is no longer valid. It may have been deleted from the keychain." */
            [Description("Unable to search the current keychain.")]
            errSecInvalidSearchRef = -25305,      //        /* "Unable to search the current keychain." */
            [Description("The specified item does not appear to be a valid keychain item.")]
            errSecNoSuchClass = -25306,           //        /* "The specified item does not appear to be a valid keychain item." */
            [Description("A default keychain could not be found.")]
            errSecNoDefaultKeychain = -25307,     //        /* "A default keychain could not be found." */
            [Description("User interaction is not allowed.")]
            errSecInteractionNotAllowed = -25308,         //        /* "User interaction is not allowed." */
            [Description("The specified attribute could not be modified.")]
            errSecReadOnlyAttr = -25309,          //        /* "The specified attribute could not be modified." */
            [Description("This keychain was created by a different version of the system software and cannot be opened.")]
            errSecWrongSecVersion = -25310,               //        /* "This keychain was created by a different version of the system software and cannot be opened." */
            [Description("This item specifies a key size which is too large or too small.")]
            errSecKeySizeNotAllowed = -25311,     //        /* "This item specifies a key size which is too large or too small." */
            [Description("A required component (data storage module) could not be loaded. You may need to restart your computer.")]
            errSecNoStorageModule = -25312,               //        /* "A required component (data storage module) could not be loaded. You may need to restart your computer." */
            [Description("A required component (certificate module) could not be loaded. You may need to restart your computer.")]
            errSecNoCertificateModule = -25313,           //        /* "A required component (certificate module) could not be loaded. You may need to restart your computer." */
            [Description("A required component (policy module) could not be loaded. You may need to restart your computer.")]
            errSecNoPolicyModule = -25314,        //        /* "A required component (policy module) could not be loaded. You may need to restart your computer." */
            [Description("User interaction is required, but is currently not allowed.")]
            errSecInteractionRequired = -25315,           //        /* "User interaction is required, but is currently not allowed." */
            [Description("The contents of this item cannot be retrieved.")]
            errSecDataNotAvailable = -25316,      //        /* "The contents of this item cannot be retrieved." */
            [Description("The contents of this item cannot be modified.")]
            errSecDataNotModifiable = -25317,     //        /* "The contents of this item cannot be modified." */
            [Description("One or more certificates required to validate this certificate cannot be found.")]
            errSecCreateChainFailed = -25318,     //        /* "One or more certificates required to validate this certificate cannot be found." */
            [Description("The specified preferences domain is not valid.")]
            errSecInvalidPrefsDomain = -25319,            //        /* "The specified preferences domain is not valid." */
            [Description("In dark wake, no UI possible")]
            errSecInDarkWake = -25320,                    //        /* "In dark wake, no UI possible" */
            /// <summary>
            /// This block runs from -25240 to -25264 and sits after -25320 in the listing. Only the
            /// uniqueness of values matters for the lookup.
            /// </summary>
            [Description("The specified access control list is not in standard (simple) form.")]
            errSecACLNotSimple = -25240,          //        /* "The specified access control list is not in standard (simple) form." */
            [Description("The specified policy cannot be found.")]
            errSecPolicyNotFound = -25241,        //        /* "The specified policy cannot be found." */
            [Description("The specified trust setting is invalid.")]
            errSecInvalidTrustSetting = -25242,   //        /* "The specified trust setting is invalid." */
            [Description("The specified item has no access control.")]
            errSecNoAccessForItem = -25243,       //        /* "The specified item has no access control." */
            [Description("Invalid attempt to change the owner of this item.")]
            errSecInvalidOwnerEdit = -25244,      //        /* "Invalid attempt to change the owner of this item." */
            [Description("No trust results are available.")]
            errSecTrustNotAvailable = -25245,     //        /* "No trust results are available." */
            [Description("Import/Export format unsupported.")]
            errSecUnsupportedFormat = -25256,     //        /* "Import/Export format unsupported." */
            [Description("Unknown format in import.")]
            errSecUnknownFormat = -25257,         //        /* "Unknown format in import." */
            [Description("Key material must be wrapped for export.")]
            errSecKeyIsSensitive = -25258,        //        /* "Key material must be wrapped for export." */
            [Description("An attempt was made to import multiple private keys.")]
            errSecMultiplePrivKeys = -25259,      //        /* "An attempt was made to import multiple private keys." */
            [Description("Passphrase is required for import/export.")]
            errSecPassphraseRequired = -25260,            //        /* "Passphrase is required for import/export." */
            [Description("The password reference was invalid.")]
            errSecInvalidPasswordRef = -25261,            //        /* "The password reference was invalid." */
            [Description("The Trust Settings Record was corrupted.")]
            errSecInvalidTrustSettings = -25262,          //        /* "The Trust Settings Record was corrupted." */
            [Description("No Trust Settings were found.")]
            errSecNoTrustSettings = -25263,               //        /* "No Trust Settings were found." */
            [Description("MAC verification failed during PKCS12 import (wrong password?)")]
            errSecPkcs12VerifyFailure = -25264,           //        /* "MAC verification failed during PKCS12 import (wrong password?)" */
            [Description("A certificate was not signed by its proposed parent.")]
            errSecNotSigner = -26267,             //        /* "A certificate was not signed by its proposed parent." */
            [Description("Unable to decode the provided data.")]
            errSecDecode = -26275,        //        /* Unable to decode the provided data. */
            [Description("The required service is not available.")]
            errSecServiceNotAvailable = -67585,           //        /* The required service is not available. */
            [Description("The client ID is not correct.")]
            errSecInsufficientClientID = -67586,          //        /* The client ID is not correct. */
            [Description("A device reset has occurred.")]
            errSecDeviceReset = -67587,           //        /* A device reset has occurred. */
            [Description("A device failure has occurred.")]
            errSecDeviceFailed = -67588,          //        /* A device failure has occurred. */
            [Description("Adding an application ACL subject failed.")]
            errSecAppleAddAppACLSubject = -67589,         //        /* Adding an application ACL subject failed. */
            [Description("The public key is incomplete.")]
            errSecApplePublicKeyIncomplete = -67590,              //        /* The public key is incomplete. */
            [Description("A signature mismatch has occurred.")]
            errSecAppleSignatureMismatch = -67591,        //        /* A signature mismatch has occurred. */
            [Description("The specified key has an invalid start date.")]
            errSecAppleInvalidKeyStartDate = -67592,              //        /* The specified key has an invalid start date. */
            [Description("The specified key has an invalid end date.")]
            errSecAppleInvalidKeyEndDate = -67593,                //        /* The specified key has an invalid end date. */
            [Description("A conversion error has occurred.")]
            errSecConversionError = -67594,               //        /* A conversion error has occurred. */
            [Description("A SSLv2 rollback error has occurred.")]
            errSecAppleSSLv2Rollback = -67595,            //        /* A SSLv2 rollback error has occurred. */
            [Description("The quota was exceeded.")]
            errSecQuotaExceeded = -67596,         //        /* The quota was exceeded. */
            [Description("The file is too big.")]
            errSecFileTooBig = -67597,            //        /* The file is too big. */
            [Description("The specified database has an invalid blob.")]
            errSecInvalidDatabaseBlob = -67598,           //        /* The specified database has an invalid blob. */
            [Description("The specified database has an invalid key blob.")]
            errSecInvalidKeyBlob = -67599,                //        /* The specified database has an invalid key blob. */
            [Description("The specified database has an incompatible blob.")]
            errSecIncompatibleDatabaseBlob = -67600,              //        /* The specified database has an incompatible blob. */
            [Description("The specified database has an incompatible key blob.")]
            errSecIncompatibleKeyBlob = -67601,           //        /* The specified database has an incompatible key blob. */
            [Description("A host name mismatch has occurred.")]
            errSecHostNameMismatch = -67602,              //        /* A host name mismatch has occurred. */
            [Description("There is an unknown critical extension flag.")]
            errSecUnknownCriticalExtensionFlag = -67603,          //        /* There is an unknown critical extension flag. */
            [Description("No basic constraints were found.")]
            errSecNoBasicConstraints = -67604,            //        /* No basic constraints were found. */
            [Description("No basic CA constraints were found.")]
            errSecNoBasicConstraintsCA = -67605,          //        /* No basic CA constraints were found. */
            [Description("The authority key ID is not valid.")]
            errSecInvalidAuthorityKeyID = -67606,         //        /* The authority key ID is not valid. */
            [Description("The subject key ID is not valid.")]
            errSecInvalidSubjectKeyID = -67607,           //        /* The subject key ID is not valid. */
            [Description("The key usage is not valid for the specified policy.")]
            errSecInvalidKeyUsageForPolicy = -67608,              //        /* The key usage is not valid for the specified policy. */
            [Description("The extended key usage is not valid.")]
            errSecInvalidExtendedKeyUsage = -67609,               //        /* The extended key usage is not valid. */
            [Description("The ID linkage is not valid.")]
            errSecInvalidIDLinkage = -67610,              //        /* The ID linkage is not valid. */
            [Description("The path length constraint was exceeded.")]
            errSecPathLengthConstraintExceeded = -67611,          //        /* The path length constraint was exceeded. */
            [Description("The root or anchor certificate is not valid.")]
            errSecInvalidRoot = -67612,           //        /* The root or anchor certificate is not valid. */
            [Description("The CRL has expired.")]
            errSecCRLExpired = -67613,            //        /* The CRL has expired. */
            [Description("The CRL is not yet valid.")]
            errSecCRLNotValidYet = -67614,        //        /* The CRL is not yet valid. */
            [Description("The CRL was not found.")]
            errSecCRLNotFound = -67615,           //        /* The CRL was not found. */
            [Description("The CRL server is down.")]
            errSecCRLServerDown = -67616,         //        /* The CRL server is down. */
            [Description("The CRL has a bad Uniform Resource Identifier.")]
            errSecCRLBadURI = -67617,             //        /* The CRL has a bad Uniform Resource Identifier. */
            [Description("An unknown certificate extension was encountered.")]
            errSecUnknownCertExtension = -67618,          //        /* An unknown certificate extension was encountered. */
            [Description("An unknown CRL extension was encountered.")]
            errSecUnknownCRLExtension = -67619,           //        /* An unknown CRL extension was encountered. */
            [Description("The CRL is not trusted.")]
            errSecCRLNotTrusted = -67620,         //        /* The CRL is not trusted. */
            [Description("The CRL policy failed.")]
            errSecCRLPolicyFailed = -67621,               //        /* The CRL policy failed. */
            [Description("The issuing distribution point was not valid.")]
            errSecIDPFailure = -67622,            //        /* The issuing distribution point was not valid. */
            [Description("An email address mismatch was encountered.")]
            errSecSMIMEEmailAddressesNotFound = -67623,           //        /* An email address mismatch was encountered. */
            [Description("The appropriate extended key usage for SMIME was not found.")]
            errSecSMIMEBadExtendedKeyUsage = -67624,              //        /* The appropriate extended key usage for SMIME was not found. */
            [Description("The key usage is not compatible with SMIME.")]
            errSecSMIMEBadKeyUsage = -67625,              //        /* The key usage is not compatible with SMIME. */
            [Description("The key usage extension is not marked as critical.")]
            errSecSMIMEKeyUsageNotCritical = -67626,              //        /* The key usage extension is not marked as critical. */
            [Description("No email address was found in the certificate.")]
            errSecSMIMENoEmailAddress = -67627,           //        /* No email address was found in the certificate. */
            [Description("The subject alternative name extension is not marked as critical.")]
            errSecSMIMESubjAltNameNotCritical = -67628,           //        /* The subject alternative name extension is not marked as critical. */
            [Description("The appropriate extended key usage for SSL was not found.")]
            errSecSSLBadExtendedKeyUsage = -67629,                //        /* The appropriate extended key usage for SSL was not found. */
            [Description("The OCSP response was incorrect or could not be parsed.")]
            errSecOCSPBadResponse = -67630,               //        /* The OCSP response was incorrect or could not be parsed. */
            [Description("The OCSP request was incorrect or could not be parsed.")]
            errSecOCSPBadRequest = -67631,                //        /* The OCSP request was incorrect or could not be parsed. */
            [Description("OCSP service is unavailable.")]
            errSecOCSPUnavailable = -67632,               //        /* OCSP service is unavailable. */
            [Description("The OCSP server did not recognize this certificate.")]
            errSecOCSPStatusUnrecognized = -67633,                //        /* The OCSP server did not recognize this certificate. */
            [Description("An end-of-data was detected.")]
            errSecEndOfData = -67634,             //        /* An end-of-data was detected. */
            [Description("An incomplete certificate revocation check occurred.")]
            errSecIncompleteCertRevocationCheck = -67635,         //        /* An incomplete certificate revocation check occurred. */
            [Description("A network failure occurred.")]
            errSecNetworkFailure = -67636,        //        /* A network failure occurred. */
            [Description("The OCSP response was not trusted to a root or anchor certificate.")]
            errSecOCSPNotTrustedToAnchor = -67637,                //        /* The OCSP response was not trusted to a root or anchor certificate. */
            [Description("The record was modified.")]
            errSecRecordModified = -67638,        //        /* The record was modified. */
            [Description("The OCSP response had an invalid signature.")]
            errSecOCSPSignatureError = -67639,            //        /* The OCSP response had an invalid signature. */
            [Description("The OCSP response had no signer.")]
            errSecOCSPNoSigner = -67640,          //        /* The OCSP response had no signer. */
            [Description("The OCSP responder was given a malformed request.")]
            errSecOCSPResponderMalformedReq = -67641,             //        /* The OCSP responder was given a malformed request. */
            [Description("The OCSP responder encountered an internal error.")]
            errSecOCSPResponderInternalError = -67642,            //        /* The OCSP responder encountered an internal error. */
            [Description("The OCSP responder is busy, try again later.")]
            errSecOCSPResponderTryLater = -67643,         //        /* The OCSP responder is busy, try again later. */
            [Description("The OCSP responder requires a signature.")]
            errSecOCSPResponderSignatureRequired = -67644,                //        /* The OCSP responder requires a signature. */
            [Description("The OCSP responder rejected this request as unauthorized.")]
            errSecOCSPResponderUnauthorized = -67645,             //        /* The OCSP responder rejected this request as unauthorized. */
            [Description("The OCSP response nonce did not match the request.")]
            errSecOCSPResponseNonceMismatch = -67646,             //        /* The OCSP response nonce did not match the request. */
            [Description("Code signing encountered an incorrect certificate chain length.")]
            errSecCodeSigningBadCertChainLength = -67647,         //        /* Code signing encountered an incorrect certificate chain length. */
            [Description("Code signing found no basic constraints.")]
            errSecCodeSigningNoBasicConstraints = -67648,         //        /* Code signing found no basic constraints. */
            [Description("Code signing encountered an incorrect path length constraint.")]
            errSecCodeSigningBadPathLengthConstraint = -67649,            //        /* Code signing encountered an incorrect path length constraint. */
            [Description("Code signing found no extended key usage.")]
            errSecCodeSigningNoExtendedKeyUsage = -67650,         //        /* Code signing found no extended key usage. */
            [Description("Code signing indicated use of a development-only certificate.")]
            errSecCodeSigningDevelopment = -67651,                //        /* Code signing indicated use of a development-only certificate. */
            [Description("Resource signing has encountered an incorrect certificate chain length.")]
            errSecResourceSignBadCertChainLength = -67652,                //        /* Resource signing has encountered an incorrect certificate chain length. */
            [Description("Resource signing has encountered an error in the extended key usage.")]
            errSecResourceSignBadExtKeyUsage = -67653,            //        /* Resource signing has encountered an error in the extended key usage. */
            [Description("The trust setting for this policy was set to Deny.")]
            errSecTrustSettingDeny = -67654,              //        /* The trust setting for this policy was set to Deny. */
            [Description("An invalid certificate subject name was encountered.")]
            errSecInvalidSubjectName = -67655,            //        /* An invalid certificate subject name was encountered. */
            [Description("An unknown qualified certificate statement was encountered.")]
            errSecUnknownQualifiedCertStatement = -67656,         //        /* An unknown qualified certificate statement was encountered. */
            /// <summary>
            /// These placeholder descriptions make the error message fall back to the enum name in
            /// parentheses for identification.
            /// </summary>
            [Description("No details")]
            errSecMobileMeRequestQueued = -67657,
            [Description("No details")]
            errSecMobileMeRequestRedirected = -67658,
            [Description("No details")]
            errSecMobileMeServerError = -67659,
            [Description("No details")]
            errSecMobileMeServerNotAvailable = -67660,
            [Description("No details")]
            errSecMobileMeServerAlreadyExists = -67661,
            [Description("No details")]
            errSecMobileMeServerServiceErr = -67662,
            [Description("No details")]
            errSecMobileMeRequestAlreadyPending = -67663,
            [Description("No details")]
            errSecMobileMeNoRequestPending = -67664,
            [Description("No details")]
            errSecMobileMeCSRVerifyFailure = -67665,
            [Description("No details")]
            errSecMobileMeFailedConsistencyCheck = -67666,
            [Description("A function was called without initializing CSSM.")]
            errSecNotInitialized = -67667,            //        /* A function was called without initializing CSSM. */
            [Description("The CSSM handle does not match with the service type.")]
            errSecInvalidHandleUsage = -67668,            //        /*  The CSSM handle does not match with the service type. */
            [Description("A reference to the calling module was not found in the list of authorized callers.")]
            errSecPVCReferentNotFound = -67669,           //        /*  A reference to the calling module was not found in the list of authorized callers. */
            [Description("A function address was not within the verified module.")]
            errSecFunctionIntegrityFail = -67670,         //        /*  A function address was not within the verified module. */
            [Description("An internal error has occurred.")]
            errSecInternalError = -67671,         //        /*  An internal error has occurred. */
            [Description("A memory error has occurred.")]
            errSecMemoryError = -67672,           //        /*  A memory error has occurred. */
            [Description("Invalid data was encountered.")]
            errSecInvalidData = -67673,           //        /*  Invalid data was encountered. */
            [Description("A Module Directory Service error has occurred.")]
            errSecMDSError = -67674,              //        /*  A Module Directory Service error has occurred. */
            [Description("An invalid pointer was encountered.")]
            errSecInvalidPointer = -67675,                //        /*  An invalid pointer was encountered. */
            [Description("Self-check has failed.")]
            errSecSelfCheckFailed = -67676,               //        /*  Self-check has failed. */
            [Description("A function has failed.")]
            errSecFunctionFailed = -67677,                //        /*  A function has failed. */
            [Description("A module manifest verification failure has occurred.")]
            errSecModuleManifestVerifyFailed = -67678,            //        /*  A module manifest verification failure has occurred. */
            [Description("An invalid GUID was encountered.")]
            errSecInvalidGUID = -67679,           //        /*  An invalid GUID was encountered. */
            [Description("An invalid handle was encountered.")]
            errSecInvalidHandle = -67680,         //        /*  An invalid handle was encountered. */
            [Description("An invalid DB list was encountered.")]
            errSecInvalidDBList = -67681,         //        /*  An invalid DB list was encountered. */
            [Description("An invalid passthrough ID was encountered.")]
            errSecInvalidPassthroughID = -67682,          //        /*  An invalid passthrough ID was encountered. */
            [Description("An invalid network address was encountered.")]
            errSecInvalidNetworkAddress = -67683,         //        /*  An invalid network address was encountered. */
            [Description("The certificate revocation list is already signed.")]
            errSecCRLAlreadySigned = -67684,              //        /*  The certificate revocation list is already signed. */
            [Description("An invalid number of fields were encountered.")]
            errSecInvalidNumberOfFields = -67685,         //        /*  An invalid number of fields were encountered. */
            [Description("A verification failure occurred.")]
            errSecVerificationFailure = -67686,           //        /*  A verification failure occurred. */
            [Description("An unknown tag was encountered.")]
            errSecUnknownTag = -67687,            //        /*  An unknown tag was encountered. */
            [Description("An invalid signature was encountered.")]
            errSecInvalidSignature = -67688,              //        /*  An invalid signature was encountered. */
            [Description("An invalid name was encountered.")]
            errSecInvalidName = -67689,           //        /*  An invalid name was encountered. */
            [Description("An invalid certificate reference was encountered.")]
            errSecInvalidCertificateRef = -67690,         //        /*  An invalid certificate reference was encountered. */
            [Description("An invalid certificate group was encountered.")]
            errSecInvalidCertificateGroup = -67691,               //        /*  An invalid certificate group was encountered. */
            [Description("The specified tag was not found.")]
            errSecTagNotFound = -67692,           //        /*  The specified tag was not found. */
            [Description("The specified query was not valid.")]
            errSecInvalidQuery = -67693,          //        /*  The specified query was not valid. */
            [Description("An invalid value was detected.")]
            errSecInvalidValue = -67694,          //        /*  An invalid value was detected. */
            [Description("A callback has failed.")]
            errSecCallbackFailed = -67695,                //        /*  A callback has failed. */
            [Description("An ACL delete operation has failed.")]
            errSecACLDeleteFailed = -67696,               //        /*  An ACL delete operation has failed. */
            [Description("An ACL replace operation has failed.")]
            errSecACLReplaceFailed = -67697,              //        /*  An ACL replace operation has failed. */
            [Description("An ACL add operation has failed.")]
            errSecACLAddFailed = -67698,          //        /*  An ACL add operation has failed. */
            [Description("An ACL change operation has failed.")]
            errSecACLChangeFailed = -67699,               //        /*  An ACL change operation has failed. */
            [Description("Invalid access credentials were encountered.")]
            errSecInvalidAccessCredentials = -67700,              //        /*  Invalid access credentials were encountered. */
            [Description("An invalid record was encountered.")]
            errSecInvalidRecord = -67701,         //        /*  An invalid record was encountered. */
            [Description("An invalid ACL was encountered.")]
            errSecInvalidACL = -67702,            //        /*  An invalid ACL was encountered. */
            [Description("An invalid sample value was encountered.")]
            errSecInvalidSampleValue = -67703,            //        /*  An invalid sample value was encountered. */
            [Description("An incompatible version was encountered.")]
            errSecIncompatibleVersion = -67704,           //        /*  An incompatible version was encountered. */
            [Description("The privilege was not granted.")]
            errSecPrivilegeNotGranted = -67705,           //        /*  The privilege was not granted. */
            [Description("An invalid scope was encountered.")]
            errSecInvalidScope = -67706,          //        /*  An invalid scope was encountered. */
            [Description("The PVC is already configured.")]
            errSecPVCAlreadyConfigured = -67707,          //        /*  The PVC is already configured. */
            [Description("An invalid PVC was encountered.")]
            errSecInvalidPVC = -67708,            //        /*  An invalid PVC was encountered. */
            [Description("The EMM load has failed.")]
            errSecEMMLoadFailed = -67709,         //        /*  The EMM load has failed. */
            [Description("The EMM unload has failed.")]
            errSecEMMUnloadFailed = -67710,               //        /*  The EMM unload has failed. */
            [Description("The add-in load operation has failed.")]
            errSecAddinLoadFailed = -67711,               //        /*  The add-in load operation has failed. */
            [Description("An invalid key was encountered.")]
            errSecInvalidKeyRef = -67712,         //        /*  An invalid key was encountered. */
            [Description("An invalid key hierarchy was encountered.")]
            errSecInvalidKeyHierarchy = -67713,           //        /*  An invalid key hierarchy was encountered. */
            [Description("The add-in unload operation has failed.")]
            errSecAddinUnloadFailed = -67714,             //        /*  The add-in unload operation has failed. */
            [Description("A library reference was not found.")]
            errSecLibraryReferenceNotFound = -67715,              //        /*  A library reference was not found. */
            [Description("An invalid add-in function table was encountered.")]
            errSecInvalidAddinFunctionTable = -67716,             //        /*  An invalid add-in function table was encountered. */
            [Description("An invalid service mask was encountered.")]
            errSecInvalidServiceMask = -67717,            //        /*  An invalid service mask was encountered. */
            [Description("A module was not loaded.")]
            errSecModuleNotLoaded = -67718,               //        /*  A module was not loaded. */
            [Description("An invalid subservice ID was encountered.")]
            errSecInvalidSubServiceID = -67719,           //        /*  An invalid subservice ID was encountered. */
            [Description("An attribute was not in the context.")]
            errSecAttributeNotInContext = -67720,         //        /*  An attribute was not in the context. */
            [Description("A module failed to initialize.")]
            errSecModuleManagerInitializeFailed = -67721,         //        /*  A module failed to initialize. */
            [Description("A module was not found.")]
            errSecModuleManagerNotFound = -67722,         //        /*  A module was not found. */
            [Description("An event notification callback was not found.")]
            errSecEventNotificationCallbackNotFound = -67723,             //        /*  An event notification callback was not found. */
            [Description("An input length error was encountered.")]
            errSecInputLengthError = -67724,      //        /*  An input length error was encountered. */
            [Description("An output length error was encountered.")]
            errSecOutputLengthError = -67725,             //        /*  An output length error was encountered. */
            [Description("The privilege is not supported.")]
            errSecPrivilegeNotSupported = -67726,         //        /*  The privilege is not supported. */
            [Description("A device error was encountered.")]
            errSecDeviceError = -67727,           //        /*  A device error was encountered. */
            [Description("The CSP handle was busy.")]
            errSecAttachHandleBusy = -67728,              //        /*  The CSP handle was busy. */
            [Description("You are not logged in.")]
            errSecNotLoggedIn = -67729,           //        /*  You are not logged in. */
            [Description("An algorithm mismatch was encountered.")]
            errSecAlgorithmMismatch = -67730,             //        /*  An algorithm mismatch was encountered. */
            [Description("The key usage is incorrect.")]
            errSecKeyUsageIncorrect = -67731,             //        /*  The key usage is incorrect. */
            [Description("The key blob type is incorrect.")]
            errSecKeyBlobTypeIncorrect = -67732,            //       /*  The key blob type is incorrect. */
            [Description("The key header is inconsistent.")]
            errSecKeyHeaderInconsistent = -67733,           //       /*  The key header is inconsistent. */
            [Description("The key header format is not supported.")]
            errSecUnsupportedKeyFormat = -67734,            //       /*  The key header format is not supported. */
            [Description("The key size is not supported.")]
            errSecUnsupportedKeySize = -67735,              //       /*  The key size is not supported. */
            [Description("The key usage mask is not valid.")]
            errSecInvalidKeyUsageMask = -67736,             //       /*  The key usage mask is not valid. */
            [Description("The key usage mask is not supported.")]
            errSecUnsupportedKeyUsageMask = -67737,         //       /*  The key usage mask is not supported. */
            [Description("The key attribute mask is not valid.")]
            errSecInvalidKeyAttributeMask = -67738,         //       /*  The key attribute mask is not valid. */
            [Description("The key attribute mask is not supported.")]
            errSecUnsupportedKeyAttributeMask = -67739,     //       /*  The key attribute mask is not supported. */
            [Description("The key label is not valid.")]
            errSecInvalidKeyLabel = -67740,                 //       /*  The key label is not valid. */
            [Description("The key label is not supported.")]
            errSecUnsupportedKeyLabel = -67741,             //       /*  The key label is not supported. */
            [Description("The key format is not valid.")]
            errSecInvalidKeyFormat = -67742,                //       /*  The key format is not valid. */
            [Description("The vector of buffers is not supported.")]
            errSecUnsupportedVectorOfBuffers = -67743,      //       /*  The vector of buffers is not supported. */
            [Description("The input vector is not valid.")]
            errSecInvalidInputVector = -67744,              //       /*  The input vector is not valid. */
            [Description("The output vector is not valid.")]
            errSecInvalidOutputVector = -67745,             //       /*  The output vector is not valid. */
            [Description("An invalid context was encountered.")]
            errSecInvalidContext = -67746,                  //       /*  An invalid context was encountered. */
            [Description("An invalid algorithm was encountered.")]
            errSecInvalidAlgorithm = -67747,                //       /*  An invalid algorithm was encountered. */
            [Description("A key attribute was not valid.")]
            errSecInvalidAttributeKey = -67748,             //       /*  A key attribute was not valid. */
            [Description("A key attribute was missing.")]
            errSecMissingAttributeKey = -67749,             //       /*  A key attribute was missing. */
            [Description("An init vector attribute was not valid.")]
            errSecInvalidAttributeInitVector = -67750,      //       /*  An init vector attribute was not valid. */
            [Description("An init vector attribute was missing.")]
            errSecMissingAttributeInitVector = -67751,      //       /*  An init vector attribute was missing. */
            [Description("A salt attribute was not valid.")]
            errSecInvalidAttributeSalt = -67752,            //       /*  A salt attribute was not valid. */
            [Description("A salt attribute was missing.")]
            errSecMissingAttributeSalt = -67753,            //       /*  A salt attribute was missing. */
            [Description("A padding attribute was not valid.")]
            errSecInvalidAttributePadding = -67754,         //       /*  A padding attribute was not valid. */
            [Description("A padding attribute was missing.")]
            errSecMissingAttributePadding = -67755,         //       /*  A padding attribute was missing. */
            [Description("A random number attribute was not valid.")]
            errSecInvalidAttributeRandom = -67756,          //       /*  A random number attribute was not valid. */
            [Description("A random number attribute was missing.")]
            errSecMissingAttributeRandom = -67757,          //       /*  A random number attribute was missing. */
            [Description("A seed attribute was not valid.")]
            errSecInvalidAttributeSeed = -67758,            //       /*  A seed attribute was not valid. */
            [Description("A seed attribute was missing.")]
            errSecMissingAttributeSeed = -67759,            //       /*  A seed attribute was missing. */
            [Description("A passphrase attribute was not valid.")]
            errSecInvalidAttributePassphrase = -67760,      //       /*  A passphrase attribute was not valid. */
            [Description("A passphrase attribute was missing.")]
            errSecMissingAttributePassphrase = -67761,      //       /*  A passphrase attribute was missing. */
            [Description("A key length attribute was not valid.")]
            errSecInvalidAttributeKeyLength = -67762,       //       /*  A key length attribute was not valid. */
            [Description("A key length attribute was missing.")]
            errSecMissingAttributeKeyLength = -67763,       //       /*  A key length attribute was missing. */
            [Description("A block size attribute was not valid.")]
            errSecInvalidAttributeBlockSize = -67764,       //       /*  A block size attribute was not valid. */
            [Description("A block size attribute was missing.")]
            errSecMissingAttributeBlockSize = -67765,       //       /*  A block size attribute was missing. */
            [Description("An output size attribute was not valid.")]
            errSecInvalidAttributeOutputSize = -67766,      //       /*  An output size attribute was not valid. */
            [Description("An output size attribute was missing.")]
            errSecMissingAttributeOutputSize = -67767,      //       /*  An output size attribute was missing. */
            [Description("The number of rounds attribute was not valid.")]
            errSecInvalidAttributeRounds = -67768,          //       /*  The number of rounds attribute was not valid.  */
            [Description("The number of rounds attribute was missing.")]
            errSecMissingAttributeRounds = -67769,          //       /*  The number of rounds attribute was missing. */
            [Description("An algorithm parameters attribute was not valid.")]
            errSecInvalidAlgorithmParms = -67770,           //       /*  An algorithm parameters attribute was not valid. */
            [Description("An algorithm parameters attribute was missing.")]
            errSecMissingAlgorithmParms = -67771,           //       /*  An algorithm parameters attribute was missing. */
            [Description("A label attribute was not valid.")]
            errSecInvalidAttributeLabel = -67772,           //       /*  A label attribute was not valid. */
            [Description("A label attribute was missing.")]
            errSecMissingAttributeLabel = -67773,           //       /*  A label attribute was missing. */
            [Description("A key type attribute was not valid.")]
            errSecInvalidAttributeKeyType = -67774,         //       /*  A key type attribute was not valid. */
            [Description("A key type attribute was missing.")]
            errSecMissingAttributeKeyType = -67775,         //       /*  A key type attribute was missing. */
            [Description("A mode attribute was not valid.")]
            errSecInvalidAttributeMode = -67776,            //       /*  A mode attribute was not valid. */
            [Description("A mode attribute was missing.")]
            errSecMissingAttributeMode = -67777,            //       /*  A mode attribute was missing. */
            [Description("An effective bits attribute was not valid.")]
            errSecInvalidAttributeEffectiveBits = -67778,   //       /*  An effective bits attribute was not valid. */
            [Description("An effective bits attribute was missing.")]
            errSecMissingAttributeEffectiveBits = -67779,   //       /*  An effective bits attribute was missing. */
            [Description("A start date attribute was not valid.")]
            errSecInvalidAttributeStartDate = -67780,       //       /*  A start date attribute was not valid. */
            [Description("A start date attribute was missing.")]
            errSecMissingAttributeStartDate = -67781,       //       /*  A start date attribute was missing. */
            [Description("An end date attribute was not valid.")]
            errSecInvalidAttributeEndDate = -67782,         //       /*  An end date attribute was not valid. */
            [Description("An end date attribute was missing.")]
            errSecMissingAttributeEndDate = -67783,         //       /*  An end date attribute was missing. */
            [Description("A version attribute was not valid.")]
            errSecInvalidAttributeVersion = -67784,         //       /*  A version attribute was not valid. */
            [Description("A version attribute was missing.")]
            errSecMissingAttributeVersion = -67785,         //       /*  A version attribute was missing. */
            [Description("A prime attribute was not valid.")]
            errSecInvalidAttributePrime = -67786,           //       /*  A prime attribute was not valid. */
            [Description("A prime attribute was missing.")]
            errSecMissingAttributePrime = -67787,           //       /*  A prime attribute was missing. */
            [Description("A base attribute was not valid.")]
            errSecInvalidAttributeBase = -67788,            //       /*  A base attribute was not valid. */
            [Description("A base attribute was missing.")]
            errSecMissingAttributeBase = -67789,            //       /*  A base attribute was missing. */
            [Description("A subprime attribute was not valid.")]
            errSecInvalidAttributeSubprime = -67790,        //       /*  A subprime attribute was not valid. */
            [Description("A subprime attribute was missing.")]
            errSecMissingAttributeSubprime = -67791,        //       /*  A subprime attribute was missing. */
            [Description("An iteration count attribute was not valid.")]
            errSecInvalidAttributeIterationCount = -67792,  //       /*  An iteration count attribute was not valid. */
            [Description("An iteration count attribute was missing.")]
            errSecMissingAttributeIterationCount = -67793,  //       /*  An iteration count attribute was missing. */
            [Description("A database handle attribute was not valid.")]
            errSecInvalidAttributeDLDBHandle = -67794,      //       /*  A database handle attribute was not valid. */
            [Description("A database handle attribute was missing.")]
            errSecMissingAttributeDLDBHandle = -67795,      //       /*  A database handle attribute was missing. */
            [Description("An access credentials attribute was not valid.")]
            errSecInvalidAttributeAccessCredentials = -67796,       //       /*  An access credentials attribute was not valid. */
            [Description("An access credentials attribute was missing.")]
            errSecMissingAttributeAccessCredentials = -67797,       //       /*  An access credentials attribute was missing. */
            [Description("A public key format attribute was not valid.")]
            errSecInvalidAttributePublicKeyFormat = -67798, //       /*  A public key format attribute was not valid. */
            [Description("A public key format attribute was missing.")]
            errSecMissingAttributePublicKeyFormat = -67799, //       /*  A public key format attribute was missing. */
            [Description("A private key format attribute was not valid.")]
            errSecInvalidAttributePrivateKeyFormat = -67800,        //       /*  A private key format attribute was not valid. */
            [Description("A private key format attribute was missing.")]
            errSecMissingAttributePrivateKeyFormat = -67801,        //       /*  A private key format attribute was missing. */
            [Description("A symmetric key format attribute was not valid.")]
            errSecInvalidAttributeSymmetricKeyFormat = -67802,      //       /*  A symmetric key format attribute was not valid. */
            [Description("A symmetric key format attribute was missing.")]
            errSecMissingAttributeSymmetricKeyFormat = -67803,      //       /*  A symmetric key format attribute was missing. */
            [Description("A wrapped key format attribute was not valid.")]
            errSecInvalidAttributeWrappedKeyFormat = -67804,        //       /*  A wrapped key format attribute was not valid. */
            [Description("A wrapped key format attribute was missing.")]
            errSecMissingAttributeWrappedKeyFormat = -67805,        //       /*  A wrapped key format attribute was missing. */
            [Description("A staged operation is in progress.")]
            errSecStagedOperationInProgress = -67806,       //       /*  A staged operation is in progress. */
            [Description("A staged operation was not started.")]
            errSecStagedOperationNotStarted = -67807,       //       /*  A staged operation was not started. */
            [Description("A cryptographic verification failure has occurred.")]
            errSecVerifyFailed = -67808,                    //       /*  A cryptographic verification failure has occurred. */
            [Description("The query size is unknown.")]
            errSecQuerySizeUnknown = -67809,                //       /*  The query size is unknown. */
            [Description("A block size mismatch occurred.")]
            errSecBlockSizeMismatch = -67810,               //       /*  A block size mismatch occurred. */
            [Description("The public key was inconsistent.")]
            errSecPublicKeyInconsistent = -67811,           //       /*  The public key was inconsistent. */
            [Description("A device verification failure has occurred.")]
            errSecDeviceVerifyFailed = -67812,              //       /*  A device verification failure has occurred. */
            [Description("An invalid login name was detected.")]
            errSecInvalidLoginName = -67813,                //       /*  An invalid login name was detected. */
            [Description("The user is already logged in.")]
            errSecAlreadyLoggedIn = -67814,                 //       /*  The user is already logged in. */
            [Description("An invalid digest algorithm was detected.")]
            errSecInvalidDigestAlgorithm = -67815,          //       /*  An invalid digest algorithm was detected. */
            [Description("An invalid CRL group was detected.")]
            errSecInvalidCRLGroup = -67816,                 //       /*  An invalid CRL group was detected. */
            [Description("The certificate cannot operate.")]
            errSecCertificateCannotOperate = -67817,        //       /*  The certificate cannot operate. */
            [Description("An expired certificate was detected.")]
            errSecCertificateExpired = -67818,              //       /*  An expired certificate was detected. */
            [Description("The certificate is not yet valid.")]
            errSecCertificateNotValidYet = -67819,          //       /*  The certificate is not yet valid. */
            [Description("The certificate was revoked.")]
            errSecCertificateRevoked = -67820,              //       /*  The certificate was revoked. */
            [Description("The certificate was suspended.")]
            errSecCertificateSuspended = -67821,            //       /*  The certificate was suspended. */
            [Description("Insufficient credentials were detected.")]
            errSecInsufficientCredentials = -67822,         //       /*  Insufficient credentials were detected. */
            [Description("The action was not valid.")]
            errSecInvalidAction = -67823,                   //       /*  The action was not valid. */
            [Description("The authority was not valid.")]
            errSecInvalidAuthority = -67824,                //       /*  The authority was not valid. */
            [Description("A verify action has failed.")]
            errSecVerifyActionFailed = -67825,              //       /*  A verify action has failed. */
            [Description("The certificate authority was not valid.")]
            errSecInvalidCertAuthority = -67826,            //       /*  The certificate authority was not valid. */
            [Description("The CRL authority was not valid.")]
            errSecInvaldCRLAuthority = -67827,              //       /*  The CRL authority was not valid. */
            [Description("The CRL encoding was not valid.")]
            errSecInvalidCRLEncoding = -67828,              //       /*  The CRL encoding was not valid. */
            [Description("The CRL type was not valid.")]
            errSecInvalidCRLType = -67829,                  //       /*  The CRL type was not valid. */
            [Description("The CRL was not valid.")]
            errSecInvalidCRL = -67830,                      //       /*  The CRL was not valid. */
            [Description("The form type was not valid.")]
            errSecInvalidFormType = -67831,                 //       /*  The form type was not valid. */
            [Description("The ID was not valid.")]
            errSecInvalidID = -67832,                       //       /*  The ID was not valid. */
            [Description("The identifier was not valid.")]
            errSecInvalidIdentifier = -67833,               //       /*  The identifier was not valid. */
            [Description("The index was not valid.")]
            errSecInvalidIndex = -67834,                    //       /*  The index was not valid. */
            [Description("The policy identifiers are not valid.")]
            errSecInvalidPolicyIdentifiers = -67835,        //       /*  The policy identifiers are not valid. */
            [Description("The time specified was not valid.")]
            errSecInvalidTimeString = -67836,               //       /*  The time specified was not valid. */
            [Description("The trust policy reason was not valid.")]
            errSecInvalidReason = -67837,                   //       /*  The trust policy reason was not valid. */
            [Description("The request inputs are not valid.")]
            errSecInvalidRequestInputs = -67838,            //       /*  The request inputs are not valid. */
            [Description("The response vector was not valid.")]
            errSecInvalidResponseVector = -67839,           //       /*  The response vector was not valid. */
            [Description("The stop-on policy was not valid.")]
            errSecInvalidStopOnPolicy = -67840,             //       /*  The stop-on policy was not valid. */
            [Description("The tuple was not valid.")]
            errSecInvalidTuple = -67841,                    //       /*  The tuple was not valid. */
            [Description("Multiple values are not supported.")]
            errSecMultipleValuesUnsupported = -67842,       //       /*  Multiple values are not supported. */
            [Description("The certificate was not trusted.")]
            errSecNotTrusted = -67843,                      //       /*  The certificate was not trusted. */
            [Description("No default authority was detected.")]
            errSecNoDefaultAuthority = -67844,              //       /*  No default authority was detected. */
            [Description("The trust policy had a rejected form.")]
            errSecRejectedForm = -67845,                    //       /*  The trust policy had a rejected form. */
            [Description("The request was lost.")]
            errSecRequestLost = -67846,                     //       /*  The request was lost. */
            [Description("The request was rejected.")]
            errSecRequestRejected = -67847,                 //       /*  The request was rejected. */
            [Description("The address type is not supported.")]
            errSecUnsupportedAddressType = -67848,          //       /*  The address type is not supported. */
            [Description("The service is not supported.")]
            errSecUnsupportedService = -67849,              //       /*  The service is not supported. */
            [Description("The tuple group was not valid.")]
            errSecInvalidTupleGroup = -67850,               //       /*  The tuple group was not valid. */
            [Description("The base ACLs are not valid.")]
            errSecInvalidBaseACLs = -67851,                 //       /*  The base ACLs are not valid. */
            [Description("The tuple credentials are not valid.")]
            errSecInvalidTupleCredendtials = -67852,        //       /*  The tuple credentials are not valid. */
            [Description("The encoding was not valid.")]
            errSecInvalidEncoding = -67853,                 //       /*  The encoding was not valid. */
            [Description("The validity period was not valid.")]
            errSecInvalidValidityPeriod = -67854,           //       /*  The validity period was not valid. */
            [Description("The requestor was not valid.")]
            errSecInvalidRequestor = -67855,                //       /*  The requestor was not valid. */
            [Description("The request descriptor was not valid.")]
            errSecRequestDescriptor = -67856,               //       /*  The request descriptor was not valid. */
            [Description("The bundle information was not valid.")]
            errSecInvalidBundleInfo = -67857,               //       /*  The bundle information was not valid. */
            [Description("The CRL index was not valid.")]
            errSecInvalidCRLIndex = -67858,                 //       /*  The CRL index was not valid. */
            [Description("No field values were detected.")]
            errSecNoFieldValues = -67859,                   //       /*  No field values were detected. */
            [Description("The field format is not supported.")]
            errSecUnsupportedFieldFormat = -67860,          //       /*  The field format is not supported. */
            [Description("The index information is not supported.")]
            errSecUnsupportedIndexInfo = -67861,            //       /*  The index information is not supported. */
            [Description("The locality is not supported.")]
            errSecUnsupportedLocality = -67862,             //       /*  The locality is not supported. */
            [Description("The number of attributes is not supported.")]
            errSecUnsupportedNumAttributes = -67863,        //       /*  The number of attributes is not supported. */
            [Description("The number of indexes is not supported.")]
            errSecUnsupportedNumIndexes = -67864,           //       /*  The number of indexes is not supported. */
            [Description("The number of record types is not supported.")]
            errSecUnsupportedNumRecordTypes = -67865,       //       /*  The number of record types is not supported. */
            [Description("Too many fields were specified.")]
            errSecFieldSpecifiedMultiple = -67866,          //       /*  Too many fields were specified. */
            [Description("The field format was incompatible.")]
            errSecIncompatibleFieldFormat = -67867,         //       /*  The field format was incompatible. */
            [Description("The parsing module was not valid.")]
            errSecInvalidParsingModule = -67868,            //       /*  The parsing module was not valid. */
            [Description("The database is locked.")]
            errSecDatabaseLocked = -67869,                  //       /*  The database is locked. */
            [Description("The data store is open.")]
            errSecDatastoreIsOpen = -67870,                 //       /*  The data store is open. */
            [Description("A missing value was detected.")]
            errSecMissingValue = -67871,                    //       /*  A missing value was detected. */
            [Description("The query limits are not supported.")]
            errSecUnsupportedQueryLimits = -67872,          //       /*  The query limits are not supported. */
            [Description("The number of selection predicates is not supported.")]
            errSecUnsupportedNumSelectionPreds = -67873,        //       /*  The number of selection predicates is not supported. */
            [Description("The operator is not supported.")]
            errSecUnsupportedOperator = -67874,                 //       /*  The operator is not supported. */
            [Description("The database location is not valid.")]
            errSecInvalidDBLocation = -67875,                   //       /*  The database location is not valid. */
            [Description("The access request is not valid.")]
            errSecInvalidAccessRequest = -67876,                //       /*  The access request is not valid. */
            [Description("The index information is not valid.")]
            errSecInvalidIndexInfo = -67877,                    //       /*  The index information is not valid. */
            [Description("The new owner is not valid.")]
            errSecInvalidNewOwner = -67878,                     //       /*  The new owner is not valid. */
            [Description("The modify mode is not valid.")]
            errSecInvalidModifyMode = -67879,                   //       /*  The modify mode is not valid. */
            [Description("A required certificate extension is missing.")]
            errSecMissingRequiredExtension = -67880,            //       /*  A required certificate extension is missing. */
            [Description("The extended key usage extension was not marked critical.")]
            errSecExtendedKeyUsageNotCritical = -67881,         //       /*  The extended key usage extension was not marked critical. */
            [Description("A timestamp was expected but was not found.")]
            errSecTimestampMissing = -67882,                    //       /*  A timestamp was expected but was not found. */
            [Description("The timestamp was not valid.")]
            errSecTimestampInvalid = -67883,                    //       /*  The timestamp was not valid. */
            [Description("The timestamp was not trusted.")]
            errSecTimestampNotTrusted = -67884,                 //       /*  The timestamp was not trusted. */
            [Description("The timestamp service is not available.")]
            errSecTimestampServiceNotAvailable = -67885,        //       /*  The timestamp service is not available. */
            [Description("An unrecognized or unsupported Algorithm Identifier in timestamp.")]
            errSecTimestampBadAlg = -67886,                      //       /*  An unrecognized or unsupported Algorithm Identifier in timestamp. */
            [Description("The timestamp transaction is not permitted or supported.")]
            errSecTimestampBadRequest = -67887,                 //       /*  The timestamp transaction is not permitted or supported. */
            [Description("The timestamp data submitted has the wrong format.")]
            errSecTimestampBadDataFormat = -67888,              //       /*  The timestamp data submitted has the wrong format. */
            [Description("The time source for the Timestamp Authority is not available.")]
            errSecTimestampTimeNotAvailable = -67889,           //       /*  The time source for the Timestamp Authority is not available. */
            [Description("The requested policy is not supported by the Timestamp Authority.")]
            errSecTimestampUnacceptedPolicy = -67890,           //       /*  The requested policy is not supported by the Timestamp Authority. */
            [Description("The requested extension is not supported by the Timestamp Authority.")]
            errSecTimestampUnacceptedExtension = -67891,        //       /*  The requested extension is not supported by the Timestamp Authority. */
            [Description("The additional information requested is not available.")]
            errSecTimestampAddInfoNotAvailable = -67892,        //       /*  The additional information requested is not available. */
            [Description("The timestamp request cannot be handled due to system failure.")]
            errSecTimestampSystemFailure = -67893,              //       /*  The timestamp request cannot be handled due to system failure. */
            [Description("A signing time was expected but was not found.")]
            errSecSigningTimeMissing = -67894,                  //       /*  A signing time was expected but was not found. */
            [Description("A timestamp transaction was rejected.")]
            errSecTimestampRejection = -67895,                  //       /*  A timestamp transaction was rejected. */
            [Description("A timestamp transaction is waiting.")]
            errSecTimestampWaiting = -67896,                    //       /*  A timestamp transaction is waiting. */
            [Description("A timestamp authority revocation warning was issued.")]
            errSecTimestampRevocationWarning = -67897,          //       /*  A timestamp authority revocation warning was issued. */
            [Description("A timestamp authority revocation notification was issued.")]
            errSecTimestampRevocationNotification = -67898,     //       /*  A timestamp authority revocation notification was issued. */
            [Description("The requested policy is not allowed for this certificate.")]
            errSecCertificatePolicyNotAllowed = -67899,         //       /*  The requested policy is not allowed for this certificate. */
            [Description("The requested name is not allowed for this certificate.")]
            errSecCertificateNameNotAllowed = -67900,           //       /*  The requested name is not allowed for this certificate. */
            [Description("The validity period in the certificate exceeds the maximum allowed.")]
            errSecCertificateValidityPeriodTooLong = -67901,    //       /*  The validity period in the certificate exceeds the maximum allowed. */
            [Description("The verified certificate is a CA rather than an end-entity")]
            errSecCertificateIsCA = -67902,                     //       /*  The verified certificate is a CA rather than an end-entity */
            #endregion

        }
    }

}
