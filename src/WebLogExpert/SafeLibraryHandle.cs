/*
 * Wraps a module handle so that the runtime frees it. The LoadLibrary import builds the handle
 * through the private constructor, and GetProcAddress looks up exports from that handle.
 * ReleaseHandle calls FreeLibrary once the handle is disposed or finalized. A failed load returns
 * zero, which this base class treats as invalid, so ReleaseHandle is not run for it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Jaltavan.WebLogExpert
{
    /// <summary>
    /// A module loaded with kernel32's LoadLibrary, freed with FreeLibrary when released.
    /// </summary>
    internal sealed class SafeLibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The marshaller needs a parameterless constructor, which may be private, to build the
        /// returned handle; true marks the handle as owned, so it is released.
        /// </summary>
        private SafeLibraryHandle() : base(true)
        {
        }

        internal static SafeLibraryHandle LoadLibrary(string fileName)
        {
            return NativeMethods.LoadLibrary(fileName);
        }

        internal IntPtr GetProcAddress(string name)
        {
            return NativeMethods.GetProcAddress(this, name);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.FreeLibrary(handle);
        }

        private static class NativeMethods
        {
            /// <summary>
            /// With CharSet.Ansi and no ExactSpelling, the runtime calls LoadLibraryA. SetLastError
            /// lets Marshal.GetLastWin32Error report why a load failed.
            /// </summary>
            [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern SafeLibraryHandle LoadLibrary(string fileName);

            /// <summary>
            /// kernel32 exports GetProcAddress under this exact name, with ANSI names only, so no A
            /// or W suffix is tried.
            /// </summary>
            [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal static extern IntPtr GetProcAddress(SafeLibraryHandle module, string procName);

            [DllImport("kernel32", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool FreeLibrary(IntPtr module);
        }
    }
}
