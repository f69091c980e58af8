// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// One Win32_LogicalDisk instance.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, string> m_properties =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string line)
        {
            string[] fields = line.Split('|');
            string[] names = { "DeviceID", "DriveType", "VolumeName" };
            for (int i = 0; i < names.Length && i < fields.Length; i++)
            {
                if (fields[i].Length > 0)
                    m_properties[names[i]] = fields[i];
            }
        }

        /// <summary>
        /// The property's value; null when it is empty.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                string value;
                return m_properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}
