/*
 * Turns the fixed numbers from BuildVersionInfo into version strings, creating a new instance on
 * each read. The public, writable IsDeveloperRelease flag decides whether Get and GetShort add the
 * build number.
 */
#region Using

using System;

#endregion

namespace Mivivel.Shared.VersionInfo
{
    public static class CrossApplicationVersion
    {
        public static bool IsDeveloperRelease = true;

        public static int ApplicationVersion
        {
            get
            {
                var versionInfo = new BuildVersionInfo();
                return versionInfo.MajorVersion;
            }
        }

        public static int BuildVersion
        {
            get
            {
                var versionInfo = new BuildVersionInfo();
                return versionInfo.BuildVersion;
            }
        }

        public static string Get()
        {
            // With the flag set this gives "Version 13.14", and cleared gives "Version 13". D2
            // pads single digits, so 5 becomes "05".
            return string.Format("Version {0}", IsDeveloperRelease ? string.Format("{0:D2}.{1:D2}", ApplicationVersion, BuildVersion) : string.Format("{0:D2}", ApplicationVersion));
        }

        public static string GetShort()
        {
            return string.Format("{0}", IsDeveloperRelease ? string.Format("{0:D2}.{1:D2}", ApplicationVersion, BuildVersion) : string.Format("{0:D2}", ApplicationVersion));
        }

        public static string GetApplicationVersion()
        {
            // Ignores IsDeveloperRelease, so the result never includes the build number.
            return string.Format("Version {0}", string.Format("{0:D2}", ApplicationVersion));
        }
    }
}
