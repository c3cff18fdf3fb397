using System;
using System.Runtime.InteropServices;

namespace SOLRIFEN.Drivers.Share
    {
    /// <summary>
    /// The kernel32 activation-context calls that ActCtx makes.
    /// </summary>
    internal static class UnsafeNativeMethods
        {
        public const uint ACTCTX_FLAG_RESOURCE_NAME_VALID = 0x008;

        // Laid out as Windows' ACTCTXW, since cbSize tells Windows which fields are there.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ACTCTX
            {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            // A resource ID in place of a name, so pointer-sized.
            public nint lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
            }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateActCtxW", SetLastError = true)]
        public static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeactivateActCtx(uint dwFlags, IntPtr ulCookie);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern void ReleaseActCtx(IntPtr hActCtx);
        }
    }
