/*
 * Reports the Windows version in two independent ways. IsWin8 reads the version string through WMI
 * once and caches it, while GetOSVersionNumber maps the Environment.OSVersion major and minor
 * numbers to 7, 8 or 10 on every call.
 */
using System;
using System.Management;

namespace CalroVik.Utils
{
    class OSVersion
    {
        // OS version check
        static readonly string VER_WIN8 = "6.2";
        static readonly string VER_WIN81 = "6.3";

        // Get current version number of the OS
        private static string _version;

        // Check whether OS is win8 or win8.1
        public static bool IsWin8()
        {
            string ver = GetOSVersion();
            // Prefix match on the WMI string, so "6.3.9600" gives true, and a null or empty string
            // gives false.
            return !string.IsNullOrEmpty(ver) && (ver.StartsWith(VER_WIN8) || ver.StartsWith(VER_WIN81));
        }

        //---------------------------------------------------------------
        // OS version
        // WIN7    :version = 6.1
        // WIN8.0  :version == 6.2
        // other   :10
        //---------------------------------------------------------------
        public static int GetOSVersionNumber()
        {
            var majorVersion = Environment.OSVersion.Version.Major;
            var minorVersion = Environment.OSVersion.Version.Minor;

            if (majorVersion == 6)
            {
                if (minorVersion == 1)
                {
                    return 7;
                }
                else if (minorVersion == 2)
                {
                    return 8;
                }
            }

            // Everything other than 6.1 or 6.2 lands here, including 6.3 and any major version
            // other than 6.
            return 10;
        }

        private static string GetOSVersion()
        {
            // The value is cached after the first query that yields a non-empty string, and an
            // empty result is queried again on the next call.
            if (string.IsNullOrEmpty(_version))
            {
                using (var mc = new ManagementClass("Win32_OperatingSystem"))
                {
                    using (var moc = mc.GetInstances())
                    {
                        foreach (var mo in moc)
                        {
                            // If several instances are returned, the last one's value is kept.
                            _version = mo["Version"].ToString();
                        }
                    }
                }
            }
            return _version;
        }
    }
}
