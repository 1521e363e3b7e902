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

            // Opening for write needs write permission under HKLM. A 32-bit Windows has no
            // Wow6432Node: its 32-bit entries are under the plain key.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, true)
                ?? Registry.LocalMachine.OpenSubKey(registryKey.Replace("Wow6432Node\\", ""), true);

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
                        // Returned whole, with the product code in braces that an installer's
                        // string carries, e.g. MsiExec.exe /X{...}.
                        uninstallString = subkey.GetValue("UninstallString").ToString();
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
            // The uninstall string is a program, in quotes when its path has spaces, then its
            // arguments: they are started apart, not the whole string as a file name.
            string[] parts = productCode.StartsWith('"') ? productCode[1..].Split('"', 2) : productCode.Split(' ', 2);
            Process.Start(parts[0], parts.Length > 1 ? parts[1].Trim() : "");
        }
    }
}
