/*
 * Decides whether a server-side version is newer than the locally configured one, and reads a
 * file's version resource. Every failure in the check makes it return false, so a missing or
 * malformed version never triggers an update.
 */
using System;
using System.Diagnostics;

namespace DorbeTix.Helpers
{
    public class Update
    {
        public static bool CheckUpdate(string cfgServer, out string cfg)
        {
            cfg = "";
            try
            {
                try
                {

                    // If reading the configured version throws, cfg stays "" and the comparison
                    // below returns false.
                    cfg = GlobalData.AppConfig.Version;
                }
                catch
                {
                }
                // The comparison is numeric by component: a server "1.2.10" against a local
                // "1.2.9" returns true, and equal versions return false.
                return VersionComparison(cfgServer, cfg);
            }
            catch
            {
                return false;
            }  
        }

        public static string GetVersion(string path)
        {
            var fileVersion = string.Empty;
            // GetVersionInfo throws FileNotFoundException for a missing file, and FileVersion is
            // null when the file has no version resource.
            FileVersionInfo oInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
            fileVersion = oInfo.FileVersion;
            return fileVersion;
        }

        private static bool VersionComparison(string version1, string version2)
        {
            try
            {
                // Version.Parse needs two to four numeric components, so "1" or "" throws and the
                // method returns false.
                Version version11= Version.Parse(version1);
                Version version22 = Version.Parse(version2);
                if (version11.CompareTo(version22) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }

        }
    }
}
