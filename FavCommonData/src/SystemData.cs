/*
 * Holds the program's fixed paths and names as static fields computed once, at type
 * initialization, and offers checks on whether its service process or window exists. Each folder
 * path ends with a backslash, which other code relies on when appending file names.
 * IsServiceActive and IsServicePaused search for a window titled from ProgramTitle and Version,
 * with or without a " - paused" suffix.
 */
using System.Diagnostics;
using FavNativeCallsHelper;
using System;


namespace FavCommonData
{
    public class SystemData
    {
        public static string ProgramTitle = "What'sNewer";
        public static string Version = "1.0";

        /// <summary>
        /// This path always uses the roaming ApplicationData folder, whatever the OS version,
        /// unlike ApplicationDataPath.
        /// </summary>
        public static string BasicApplicationDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Whatsnewer\\";
        private static string GetApplicationDataPath()
        {
            // Below Windows major version 6 the data lives in roaming AppData; from 6 on, "Low" is
            // appended to the local folder, so "...\\AppData\\Local" becomes
            // "...\\AppData\\LocalLow\\...".
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Whatsnewer\\";
            }
            else
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "Low\\Whatsnewer\\";
            }
        }
        public static string ApplicationDataPath = GetApplicationDataPath();
        private static string GetInternalFilesPath()
        {
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Whatsnewer\\_InternalFiles\\";
            }
            else
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "Low\\Whatsnewer\\_InternalFiles\\";
            }
        }
        public static string InternalFilesPath = GetInternalFilesPath();
        /// <summary>
        /// The user's Favorites folder; where the system names none, the one in the user's profile,
        /// where Windows keeps it.
        /// </summary>
        private static string GetFavoritesPath()
        {
            string Favorites = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites);
            // GetFolderPath returns an empty string when the folder is not defined, so the
            // profile's Favorites folder is used instead.
            if (Favorites == "")
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "\\Favorites";
            }
            return Favorites;
        }
        public static string FavoritesPath = GetFavoritesPath();
        public static string HelpPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Whatsnewer\\wnerhelp.chm";

        public static string AboutVersionString = "";

        public static bool IsServiceRunning()
        {
            // Every process with the current process's name is counted, including this one, so
            // more than one means another copy is running.
            Process[] ps = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName);

            if (ps.Length > 1)
            {
                return true;
            }
            return false;
        }

        public static bool IsServiceActive()
        {
            // The window is searched for by the title ProgramTitle + " " + Version; a non-zero
            // handle means it was found.
            IntPtr ServiceWindow
                = NativeCallsHelper.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, ProgramTitle + " " + Version);
            if (ServiceWindow != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        public static bool IsServicePaused()
        {
            // Same search, but for the title with the " - paused" suffix.
            IntPtr ServiceWindow
                = NativeCallsHelper.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, ProgramTitle + " " + Version + " - paused");
            if (ServiceWindow != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }
    }
}
