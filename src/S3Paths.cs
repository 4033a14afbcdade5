/*
 * Builds storage key paths for firmware version, filename and directory entries, choosing the beta
 * or release folder by a flag. Version and filename keys have the running assembly's major.minor
 * version inserted, so each tool version reads its own key.
 */
using System;
using System.Reflection;

namespace SV43FirmwareTool
{
    internal class S3Paths
    {
        private static string FirmwareVersion = @"styleview/sv43_sv44/firmware/controller/version_user_upgrade_v{0}.txt";
        private static string BetaFirmwareVersion = @"styleview/sv43_sv44/firmware/controller/beta/version_user_upgrade_v{0}.txt";
        private static string FirmwareFilename = @"styleview/sv43_sv44/firmware/controller/filename_user_upgrade_v{0}.txt";
        private static string BetaFirmwareFilename = @"styleview/sv43_sv44/firmware/controller/beta/filename_user_upgrade_v{0}.txt";
        private static string FirmwareDirectory = @"styleview/sv43_sv44/firmware/controller/";
        private static string BetaFirmwareDirectory = @"styleview/sv43_sv44/firmware/controller/beta/";

        private static string GetToolVersionString()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // ToString(2) keeps only the major and minor parts, dropping build and revision.
            return ver.ToString(2);
        }

        public static string GetFirmwareVersion(bool beta_flag)
        {
            return beta_flag ?
                string.Format(BetaFirmwareVersion, GetToolVersionString()) :
                string.Format(FirmwareVersion, GetToolVersionString());
        }

        public static string GetFirmwareFilename(bool beta_flag)
        {
            return beta_flag ?
                string.Format(BetaFirmwareFilename, GetToolVersionString()) :
                string.Format(FirmwareFilename, GetToolVersionString());
        }

        public static string GetFirmwareDirectory(bool beta_flag)
        {
            // Directory paths have no version placeholder and end with a slash.
            return beta_flag ? BetaFirmwareDirectory : FirmwareDirectory;
        }
    }
}
