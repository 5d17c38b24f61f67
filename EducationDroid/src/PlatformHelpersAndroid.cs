/*
 * Implements IPlatformHelpers for Android from static fields that other code in the assembly can
 * set. Those fields hold density factors, a version string, an activity and a density bucket.
 * Density and SmallDevice read these fields, GetVersion asks the package manager through
 * MainActivity.Instance, and CloseApp kills the process.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using EducationCore.ServiceInterface;

namespace Education.Droid
{
    public class PlatformHelpersAndroid : IPlatformHelpers
    {
        /// <summary>
        /// The static fields are shared by all instances and default to 1.0, empty, null and Xhigh
        /// until internal code sets them.
        /// </summary>
        internal static float s_DensityWidthBased = 1.0f;
        internal static float s_DensityHeightBased = 1.0f;
        internal static float s_DensityDiagonal = 1.0f;
        internal static string s_strVersion = "";
        internal static Activity s_mainActivity = null;
        internal static Android.Util.DisplayMetricsDensity s_densityDpi = Android.Util.DisplayMetricsDensity.Xhigh;

        public void CloseApp()
        {
            // Ends the current process directly, without finishing activities first.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public float Density
        {
            get
            {
                return PlatformHelpersAndroid.s_DensityDiagonal;
            }
            internal set
            {
                PlatformHelpersAndroid.s_DensityDiagonal = value;
            }
        }

        public string GetVersion()
        {
            Activity context = MainActivity.Instance;
            // Builds "VersionName (VersionCode)", for example "1.2 (5)". MainActivity.Instance
            // must already be set.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName + " (" + context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString() + ")";
        }

        public bool SmallDevice
        {
            get
            {
                // High density and below count as small.
                return s_densityDpi < DisplayMetricsDensity.Xhigh;
            }
        }

        /// <summary>
        /// Returns the same fixed Guid on every call.
        /// </summary>
        public Guid GetAppESID()
        {
            return new Guid("00000000-0000-0000-0000-000000000000");
        }
    }
}
