/*
 * Builds, once, the absolute paths of the app's data folder and of the log and configuration files
 * inside it; every path is read-only and stays fixed for the life of the process.
 */
using System;
using System.IO;

namespace SyncApp.Common;

public static class AppFilePaths
{
    private static string DataFolder { get; }
    public static string LogFilePath { get; }
    public static string SynchronConfigurationFilePath { get; }
    public static string WirelessSyncConfigurationFilePath { get; }

    private const string ApplicationFolderName = "SyncApp";
    public const string ApplicationName = "SyncApp";

    static AppFilePaths()
    {
        // CommonApplicationData is a machine-wide folder, so every user account on the machine
        // shares the same log and configuration files.
        DataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DorriRo",
            ApplicationFolderName
        );

        LogFilePath = Path.Combine(DataFolder, "log.txt");

        SynchronConfigurationFilePath = Path.Combine(DataFolder, "SynchronConfiguration.cfg");

        WirelessSyncConfigurationFilePath = Path.Combine(DataFolder, "WirelessSyncConfiguration.cfg");
    }
}
