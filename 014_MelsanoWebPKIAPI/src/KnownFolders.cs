/*
 * Resolves Windows known-folder paths through the shell's SHGetKnownFolderPath, mapping each
 * KnownFolder value to a GUID string held in a fixed table. The public overloads only choose flags
 * and a failure mode, and all of them end in one private GetPath that parses the GUID, calls the
 * shell and converts the returned wide string. On failure that method either returns null or
 * raises ExternalException carrying the HRESULT, depending on the boolean handed down. Initialize
 * makes the same call with creation flags and discards the path.
 */
using System;
using System.Runtime.InteropServices;

namespace Melsano.WebPKI.API {
    public static partial class KnownFolders {
        /// <summary>
        /// The GUID is marshalled as a pointer to the struct (LPStruct), matching the native
        /// by-reference folder id; the int result is the HRESULT, and the path itself comes back
        /// through the out pointer as a native wide string.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        // Guids conhecidos
        private static string[] _guids = new string[]{
            StringResolver.GetString(1677253913), StringResolver.GetString(1677253930), StringResolver.GetString(1677254087), StringResolver.GetString(1677254032), StringResolver.GetString(1677254061), StringResolver.GetString(1677253758), StringResolver.GetString(1677253643), StringResolver.GetString(1677253668), StringResolver.GetString(1677253873), StringResolver.GetString(1677253762),
            StringResolver.GetString(1677254495), StringResolver.GetString(1677254504), StringResolver.GetString(1677254405), StringResolver.GetString(1677254614), StringResolver.GetString(1677254627), StringResolver.GetString(1677254588), StringResolver.GetString(1677254217), StringResolver.GetString(1677254170), StringResolver.GetString(1677254199), StringResolver.GetString(1677254336), StringResolver.GetString(1677254301), StringResolver.GetString(1677254318),
            StringResolver.GetString(1677252987), StringResolver.GetString(1677252884), StringResolver.GetString(1677252897), StringResolver.GetString(1677253106), StringResolver.GetString(1677253007), StringResolver.GetString(1677252696), StringResolver.GetString(1677252725), StringResolver.GetString(1677252614), StringResolver.GetString(1677252819), StringResolver.GetString(1677252844), StringResolver.GetString(1677252793), StringResolver.GetString(1677253450), StringResolver.GetString(1677253479), StringResolver.GetString(1677253424), StringResolver.GetString(1677253581), StringResolver.GetString(1677253534), StringResolver.GetString(1677253547), StringResolver.GetString(1677253188), StringResolver.GetString(1677253137), StringResolver.GetString(1677253154), StringResolver.GetString(1677253375), StringResolver.GetString(1677253256), StringResolver.GetString(1677253285), StringResolver.GetString(1677247862), StringResolver.GetString(1677247747), StringResolver.GetString(1677247964), StringResolver.GetString(1677247977), StringResolver.GetString(1677247930), StringResolver.GetString(1677247575), StringResolver.GetString(1677247584), StringResolver.GetString(1677247549), StringResolver.GetString(1677247694), StringResolver.GetString(1677247643), StringResolver.GetString(1677247668),
			StringResolver.GetString(1677248321), StringResolver.GetString(1677248274), StringResolver.GetString(1677248303), StringResolver.GetString(1677248504), StringResolver.GetString(1677248405), StringResolver.GetString(1677248422), StringResolver.GetString(1677248115), StringResolver.GetString(1677248012), StringResolver.GetString(1677248217), StringResolver.GetString(1677248234), StringResolver.GetString(1677248135), StringResolver.GetString(1677246800), StringResolver.GetString(1677246829), StringResolver.GetString(1677246782), StringResolver.GetString(1677246923), StringResolver.GetString(1677246948), StringResolver.GetString(1677246897), StringResolver.GetString(1677246530), StringResolver.GetString(1677246495), StringResolver.GetString(1677246504), StringResolver.GetString(1677246661), StringResolver.GetString(1677246614), StringResolver.GetString(1677246627), StringResolver.GetString(1677247356), StringResolver.GetString(1677247241), StringResolver.GetString(1677247450), StringResolver.GetString(1677247479), StringResolver.GetString(1677247360), StringResolver.GetString(1677247069), StringResolver.GetString(1677247086), StringResolver.GetString(1677247035), StringResolver.GetString(1677247188), StringResolver.GetString(1677247201), StringResolver.GetString(1677247154), StringResolver.GetString(1677249871), StringResolver.GetString(1677249816), StringResolver.GetString(1677249845), StringResolver.GetString(1677249990)};

        /// <summary>
        /// Non-throwing form: any failure yields null instead of an exception.
        /// </summary>
        public static string GetPath(KnownFolder folder) {
            return GetPath(folder, false);
        }

        /// <summary>
        /// Passes DontVerify, so the shell is asked not to check that the folder exists before
        /// returning its path.
        /// </summary>
        public static string GetPath(KnownFolder folder, bool throwIfFails) {
            return GetPath(folder, KnownFolderFlags.DontVerify, throwIfFails);
        }

        /// <summary>
        /// Non-throwing form of the default-path lookup: failures yield null.
        /// </summary>
        public static string GetDefaultPath(KnownFolder folder) {
            return GetDefaultPath(folder, false);
        }

        /// <summary>
        /// Adds DefaultPath to DontVerify, asking the shell for the folder's default location
        /// rather than its current one.
        /// </summary>
        public static string GetDefaultPath(KnownFolder folder, bool throwIfFails) {
            return GetPath(folder, KnownFolderFlags.DefaultPath | KnownFolderFlags.DontVerify, throwIfFails);
        }

        public static void Initialize(KnownFolder folder) {
            Initialize(folder, false);
        }

        /// <summary>
        /// Combines Create and Init and ignores the returned path, so a caller learns of failure
        /// only when throwIfFails is true.
        /// </summary>
        public static void Initialize(KnownFolder folder, bool throwIfFails) {
            GetPath(folder, KnownFolderFlags.Create | KnownFolderFlags.Init, throwIfFails);
        }

        /// <summary>
        /// The third parameter, named defaultUser, receives the caller's throwIfFails value and
        /// only decides whether a failure throws; it is not passed to the shell.
        /// </summary>
        static string GetPath(KnownFolder folder, KnownFolderFlags flags, bool defaultUser) {
            IntPtr outPath;
            // The enum's numeric value indexes _guids, so KnownFolder members must follow the
            // table's order; a value past the end throws IndexOutOfRangeException before the shell
            // is called. IntPtr.Zero as the token asks for the current user's folder.
            var result = SHGetKnownFolderPath(new Guid(_guids[(int)folder]), (uint)flags, IntPtr.Zero, out outPath);
            // HRESULT success codes are zero or positive; a negative result is a failure and, when
            // the caller asks for it, is raised with that code as the exception's ErrorCode.
            if (result >= 0) {
                // Reads outPath as a null-terminated UTF-16 string, the form the shell returns.
                return Marshal.PtrToStringUni(outPath);
            } else if (defaultUser) {
                throw new ExternalException(StringResolver.GetString(1677249939), result);
            }
            // Reached only on a failed call when no exception was requested.
            return null;
        }

    }
}
