using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SystemTray.HelperClasses {
    /// <summary>
    /// (Internal accessor for) WIN32 API methods used for shell icons.
    /// </summary>
    public static class Win32 {

        #region Externs

        [DllImport("Shell32.dll", EntryPoint = "SHGetFileInfo")]
        private static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            out SHFILEINFO psfi,
            uint cbfileInfo,
            SHGFI uFlags);

        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        private static extern bool DestroyIcon(IntPtr hicon);
        #endregion

        #region Wrappers

        /// <summary>
        /// Returns an ICON for the application associated with the specified file
        /// extension, with a specific size.
        /// </summary>
        /// <param name="extension">Extension to get the icon for.</param>
        /// <returns>Icon object.</returns>
        /// <exception cref="ArgumentNullException">Extension was null or empty.</exception>
        public static Icon GetIconFromExtension(string extension) {
            return GetIconFromExtension(extension, IconSize.Medium);
        }


        /// <summary>
        /// Returns an ICON for the application associated with the specified file
        /// extension, with a specific size.
        /// </summary>
        /// <param name="extension">Extension to get the icon for.</param>
        /// <param name="iconSize">Large or small icon.</param>
        /// <returns>Icon object.</returns>
        /// <exception cref="ArgumentNullException">Extension was null or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Size is unknown.</exception>
        public static Icon GetIconFromExtension(string extension, IconSize iconSize) {
            // Validate string and append a "." to the extension.
            if (String.IsNullOrWhiteSpace(extension)) {
                throw new ArgumentNullException("extension is null");
            }

            // Some defaults.
            SHFILEINFO shfi = new SHFILEINFO(true);
            // Passed to SHGetFileInfo as cbFileInfo so the shell knows how large the struct it
            // fills is.
            int shfiSize = Marshal.SizeOf<SHFILEINFO>(shfi);

            // Translate our function input into something that PInvoke understands.
            SHGFI flags = SHGFI.SHGFI_LARGEICON;
            // Medium keeps the default large size because SHGFI_LARGEICON is zero, so SHGFI_ICON
            // alone selects it.
            switch (iconSize) {
                case IconSize.Small:
                    flags = SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON;
                    break;
                case IconSize.Medium:
                    flags = SHGFI.SHGFI_ICON;
                    break;
                case IconSize.Large:
                    // SHGFI_SHELLICONSIZE asks for the size set in the shell's settings rather
                    // than the system metric size.
                    flags = SHGFI.SHGFI_ICON | SHGFI.SHGFI_SHELLICONSIZE;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(iconSize), iconSize, null);
            }

            // Always use these two.
            flags |= SHGFI.SHGFI_USEFILEATTRIBUTES | SHGFI.SHGFI_TYPENAME;

            // Properly format the extension.
            string newExt = extension;
            // The shell only maps an extension to a type when it starts with a dot, so "pdf"
            // becomes ".pdf" and ".pdf" stays as is.
            if (newExt[0] != '.') {
                newExt = "." + newExt;
            }

            // Call the dll.
            SHGetFileInfo(newExt, (uint)FileAttributes.Normal, out shfi, (uint)shfiSize, flags);

            // If we got a valid icon handle, return that icon.
            if (shfi.hIcon != IntPtr.Zero)
                return Icon.FromHandle(shfi.hIcon);

            // Otherwise there is no icon for the extension.
            return null;
        }

        /// <summary>
        /// Releases the native icon handle. An icon made by Icon.FromHandle does not own its
        /// handle, so disposing it does not free the handle.
        /// </summary>
        public static bool DestroyIcon(Icon icon) {
            return DestroyIcon(icon.Handle);
        }
        #endregion

        #region Structs & Enums

        /// <summary>
        /// Managed layout of the shell's file info record. Both string lengths must match the
        /// native sizes of 260 and 80 characters.
        /// </summary>
        private struct SHFILEINFO {
            /// <summary>
            /// The parameter is ignored. It exists only so the struct can have a constructor that
            /// clears every field.
            /// </summary>
            public SHFILEINFO(bool b) {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0;
                szDisplayName = "";
                szTypeName = "";
            }
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        } ;

        [Flags]
        private enum SHGFI // Not all are used, but this way it's easier to copy if I need other ones later.
{
            SHGFI_ICON = 0x000000100,           // get icon
            SHGFI_DISPLAYNAME = 0x000000200,    // get display name
            SHGFI_TYPENAME = 0x000000400,       // get type name
            SHGFI_ATTRIBUTES = 0x000000800,     // get attributes
            SHGFI_ICONLOCATION = 0x000001000,   // get icon location
            SHGFI_EXETYPE = 0x000002000,        // return exe type
            SHGFI_SYSICONINDEX = 0x000004000,   // get system icon index
            SHGFI_LINKOVERLAY = 0x000008000,    // put a link overlay on icon
            SHGFI_SELECTED = 0x000010000,       // show icon in selected state
            SHGFI_ATTR_SPECIFIED = 0x000020000, // get only specified attributes
            SHGFI_LARGEICON = 0x000000000,      // get large icon
            SHGFI_SMALLICON = 0x000000001,      // get small icon
            SHGFI_OPENICON = 0x000000002,       // get open icon
            SHGFI_SHELLICONSIZE = 0x000000004,  // get shell size icon
            SHGFI_PIDL = 0x000000008,           // pszPath is a pidl
            SHGFI_USEFILEATTRIBUTES = 0x000000010,  // use passed dwFileAttribute
        }

        /// <summary>
        /// Translated into SHGFI flags in GetIconFromExtension. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public enum IconSize {
            Small = 0,
            Medium = 1,
            Large = 2
        }
        #endregion
    }
}
