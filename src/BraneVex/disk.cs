using System;
using System.IO;
using System.Management;

namespace BraneVex
{
    internal class DiskSpaceInfo
    {
        public long total_space { get; set; }
        public long free_space { get; set; }
        public double percent_free { get; set; }
    }

    internal static class DiskSpaceUtility
    {
        /// <summary>
        /// This measures the drive of the current working directory, which under a scheduler need
        /// not be the agent's drive. The percent is unrounded: 25 GB free of 100 GB gives 25.0.
        /// </summary>
        public static DiskSpaceInfo GetDiskSpaceInfo()
        {
            // Get the root directory of the current drive
            string rootDirectory = Path.GetPathRoot(Environment.CurrentDirectory);

            // Create a DriveInfo object for the current drive
            DriveInfo currentDrive = new DriveInfo(rootDirectory);

            // Get the total size of the current drive in bytes
            long totalSize = currentDrive.TotalSize;

            // Get the total  free space on the current drive in bytes
            long freeSpace = currentDrive.TotalFreeSpace;

            // Calculate the percentage of free space on the current drive
            double freeSpacePercentage = ((double)freeSpace / totalSize) * 100;

            return new DiskSpaceInfo
            {
                total_space = totalSize,
                free_space = freeSpace,
                percent_free = freeSpacePercentage
            };
        }
    }
}
