// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
namespace System.Management
{
    /// <summary>
    /// The WMI namespace a query runs in; every scope sees the same drives here.
    /// </summary>
    public class ManagementScope
    {
        public ManagementScope()
        {
        }

        public ManagementScope(string path)
        {
        }
    }
}
