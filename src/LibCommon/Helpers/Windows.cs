/*
 * Windows-specific helpers for managing entries under the current user's Run registry key, so a
 * command starts at logon, and for two ways to ask about administrator rights. The startup methods
 * log failures instead of throwing, and removal first checks IsStartUpItem. IsRunAsAdmin asks
 * whether the current identity is in the Administrators role. IsProcessElevated reads the
 * elevation flag from the process token through native calls and throws Win32Exception when one
 * fails.
 */
namespace LibCommon.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Principal;
    using System.Windows.Forms;

    using LibCommon.Extension_methods;

    using log4net;

    using Microsoft.OneCode.Utilities;
    using Microsoft.Win32;

    public static class Windows
    {
        private static readonly ILog _log = LogManager.GetLogger(@"");

        // Credits: http://www.codeproject.com/KB/Articles/3897/Getting-Notified-when-a-System-Command-Is-to-be-Ex
        private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static void AddStartUpItem(string name, string command, string arg = "")
        {
            if (command.IsNullOrEmpty())
            {
                return;
            }

            // The command, after AddQuote, and the argument are joined by one space, so an empty
            // argument leaves a trailing space in the stored value.
            command = command.AddQuote() + " " + arg;

            try
            {
                // Opens the key writable; a missing key ends the call silently instead of creating
                // it.
                using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);

                if (key == null)
                {
                    return;
                }

                _log.InfoFormat("{0}", name);
                _log.InfoFormat("{0}", command);
                // SetValue replaces any existing value of the same name, so calling again updates
                // the command.
                key.SetValue(name, command);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("AddStartUpItem failed! {0}", e.Message);
            }
        }

        public static void RemovetartUpItem(string name)
        {
            // When no entry exists, the key is never opened for writing.
            if (!IsStartUpItem(name))
            {
                return;
            }

            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);

                // Passing false means a value that disappeared in the meantime raises no
                // exception.
                key?.DeleteValue(name, false); 
            }
            catch (Exception e)
            {
                _log.ErrorFormat("RemovetartUpItem failed! {0}", e.Message);
            }
        }

        public static bool IsStartUpItem(string name)
        {
            string ret = "";

            RegistryKey key = null;
            try
            {
                // Opened read-only; a failure to open is logged and treated like a missing key.
                key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
            }
            catch (Exception ex)
            {
                Logger.Log.ErrorFormat("Exception: {0}", ex.Message);
            }
            if (key == null)
            {
                return false;
            }

            var value = key.GetValue(name);
            key.Close();

            if (value != null)
            {
                ret = value.ToString();
            }
           
            // An entry counts only when its value exists and its text isn't empty.
            return !ret.IsNullOrEmpty();
        }

        public static bool IsRunAsAdmin()
        {
            // Checks role membership through the current WindowsIdentity; a null identity counts
            // as not admin.
            var wi = WindowsIdentity.GetCurrent();

            if (wi == null)
            {
                return false;
            }

            var wp = new WindowsPrincipal(wi);
            
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }

        // https://www.codeproject.com/Articles/19360/Elevating-the-Privileges-of-the-Running-Process#IsRunAsAdmin
        // http://blogs.msdn.com/b/ricom/archive/2004/12/10/279612.aspx
        /// <summary>
        /// The function checks whether the current process is run as administrator. 
        /// In other words, it dictates whether the primary access token of the 
        /// process belongs to user account that is a member of the local 
        /// Administrators group and it is elevated.
        /// </summary>
        /// <returns>
        /// Returns true if the primary access token of the process belongs to user 
        /// account that is a member of the local Administrators group and it is 
        /// elevated. Returns false if the token does not.
        /// </returns>
        /// <exception cref="System.ComponentModel.Win32Exception">
        /// When any native Windows API call fails, the function throws a Win32Exception 
        /// with the last error code.
        /// </exception>
        /// <remarks>
        /// TOKEN_INFORMATION_CLASS provides TokenElevationType to check the elevation type 
        /// (TokenElevationTypeDefault / TokenElevationTypeLimited /TokenElevationTypeFull) of 
        /// the process. It is different from TokenElevation in that, when UAC is turned off, 
        /// elevation type always returns TokenElevationTypeDefault even though the process is 
        /// elevated (Integrity Level == High). In other words, it is not safe to say if the 
        /// process is elevated based on elevation type. Instead, we should use 
        /// TokenElevation.
        /// </remarks>
        public static bool IsProcessElevated()
        {
            bool fIsElevated = false;
            SafeTokenHandle hToken = null;
            // Holds the buffer size going in; after GetTokenInformation it holds the number of
            // bytes written.
            int cbTokenIL = 0;
            IntPtr pElevationResult = IntPtr.Zero;

            try
            {
                // Open the primary access token of the process with TOKEN_QUERY.
                if (!NativeMethods.OpenProcessToken(
                        Process.GetCurrentProcess().Handle,
                        NativeConstants.TOKEN_QUERY,
                        out hToken))
                {
                    // Win32Exception built with no arguments takes the last Win32 error code.
                    throw new Win32Exception();
                }

                // Retrieve token elevation information.
                cbTokenIL = Marshal.SizeOf(typeof(NativeConstants.TOKEN_ELEVATION));
                // Unmanaged buffer sized for one TOKEN_ELEVATION; the finally block frees it on
                // every path.
                pElevationResult = Marshal.AllocHGlobal(cbTokenIL);

                if (pElevationResult == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                if (!NativeMethods.GetTokenInformation(
                        hToken,
                        NativeConstants.TOKEN_INFORMATION_CLASS.TokenElevation,
                        pElevationResult,
                        cbTokenIL,
                        out cbTokenIL))
                {
                    throw new Win32Exception();
                }

                // Marshal the TOKEN_ELEVATION struct from native to .NET object.
                NativeConstants.TOKEN_ELEVATION elevation = (NativeConstants.TOKEN_ELEVATION)Marshal.PtrToStructure(
                        pElevationResult, typeof(NativeConstants.TOKEN_ELEVATION));

                // TOKEN_ELEVATION.TokenIsElevated is a non-zero value if the token 
                // has elevated privileges; otherwise, a zero value.
                fIsElevated = (elevation.TokenIsElevated != 0);
            }
            finally
            {
                // Centralized cleanup for all allocated resources.
                if (hToken != null)
                {
                    // Closing the SafeTokenHandle releases the token even when an exception was
                    // thrown above.
                    hToken.Close();
                    hToken = null;
                }

                if (pElevationResult != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pElevationResult);
                    pElevationResult = IntPtr.Zero;
                    cbTokenIL = 0;
                }
            }

            // Reached only when no exception was thrown; false means the token isn't elevated.
            return fIsElevated;
        }
    }
}
