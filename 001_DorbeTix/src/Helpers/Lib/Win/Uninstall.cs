using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace DorbeTix.Helpers.Lib.Win
{
    public class Uninstall
    {
        private const string ImportDll = "Lib/Win/DriverUninstall.dll";
        private const CharSet charSet = CharSet.Ansi;

        [DllImport(ImportDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UnInstallDriver")]
        public static extern int UnInstallDriver(string printername);

        [DllImport(ImportDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetDriverVersion")]
        public static extern int GetDriverVersion(string strPrinterName, StringBuilder version, int len);

        /// <summary>
        /// Searches only the 32-bit uninstall entries under HKLM and returns the UninstallString of
        /// the first DisplayName containing displayName, or an empty string.
        /// </summary>
        public static string GetProductCode(string displayName)
        {
            string names = "";
            string uninstallString = string.Empty;

            string registryKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            // Opening for write needs write permission under HKLM.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, true);

            foreach (string subkeyName in key.GetSubKeyNames())
            {
                RegistryKey subkey = key.OpenSubKey(subkeyName);
                // Entries lacking DisplayName or UninstallString throw on ToString and are
                // skipped.
                try
                {
                    var name = subkey.GetValue("DisplayName").ToString();
                    names += name;
                    if (name.Contains(displayName))
                    {
                        // Only the text before the first '{' is kept; a string without braces is
                        // returned whole.
                        uninstallString = subkey.GetValue("UninstallString").ToString().Split(new char[] { '{', '}' })[0];
                        return uninstallString;
                    }
                }
                catch
                {
                }
            }
            return uninstallString;
        }

        public static void UninstallByProductCode(string productCode)
        {
            Process.Start(productCode);
        }
    }
}
