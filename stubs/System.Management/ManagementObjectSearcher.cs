// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Runs a query over Win32_LogicalDisk; a WHERE DriveType= N clause is applied.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery m_query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match driveType = Regex.Match(m_query.QueryString, @"WHERE\s+DriveType\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            List<ManagementObject> objects = new List<ManagementObject>();
            foreach (string line in ReadDiskLines())
            {
                ManagementObject disk = new ManagementObject(line);
                if (!driveType.Success || driveType.Groups[1].Value == (string)disk["DriveType"])
                    objects.Add(disk);
            }
            return new ManagementObjectCollection(objects);
        }

        /// <summary>
        /// The lines of the drives file; none when the variable or the file is missing.
        /// </summary>
        internal static List<string> ReadDiskLines()
        {
            List<string> lines = new List<string>();
            string path = Environment.GetEnvironmentVariable("WMI_LOGICAL_DISKS");
            if (path != null && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim().Length > 0)
                        lines.Add(line.Trim());
                }
            }
            return lines;
        }
    }
}
