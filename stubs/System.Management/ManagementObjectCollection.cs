// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The instances a query found.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }
}
