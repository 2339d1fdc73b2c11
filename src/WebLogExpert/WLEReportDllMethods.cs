/*
 * Loads the native WLEReport.dll once, in the static constructor, and exposes its IsLicensed
 * export as a delegate. The DLL location comes from the Path value under HKLM\Software\WebLog
 * Expert, with the bare file name as the fallback. If loading fails, IsLicensed stays null.
 * Callers treat any nonzero return as a reason to stop the service.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace Jaltavan.WebLogExpert
{
    internal static class WLEReportDllMethods 
    {
        /// <summary>
        /// Held for the life of the process so the function pointer behind IsLicensed stays valid.
        /// </summary>
        private static SafeLibraryHandle m_ReportDll;
        internal delegate Int32 DllIsLicensed();
        internal static DllIsLicensed IsLicensed;

        private static string GetReportDLLPath()
        {
            try
            {
                // A missing Path value makes Path.Combine throw. The catch then leads to the
                // fallback below.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\WebLog Expert");
                if (key != null)
                {
                    string s = (string)key.GetValue("Path");
                    return Path.Combine(s, "WLEReport.dll");
                }
            }
            catch
            {
                //The installer directory does not exists
            }

            // A bare name lets Windows apply its normal DLL search order.
            return "WLEReport.dll"; //Load from the system directory
        }

        private static System.Delegate GetProcDelegate(string name, Type t)
        {
            // Marshals the export found under the given name into a delegate of type t.
            IntPtr addr = m_ReportDll.GetProcAddress(name);
            return System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(addr, t);
        }

        static WLEReportDllMethods()
        {
            m_ReportDll = SafeLibraryHandle.LoadLibrary(GetReportDLLPath());
            // Returns without binding IsLicensed, which leaves it null.
            if (m_ReportDll.IsInvalid)
            {
                return;
            }

            IsLicensed = (DllIsLicensed)GetProcDelegate("IsLicensed", typeof(DllIsLicensed));
        }
    }
}
