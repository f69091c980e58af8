// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
namespace System.Management
{
    /// <summary>
    /// A WQL event query.
    /// </summary>
    public class WqlEventQuery
    {
        public string EventClassName { get; set; }

        public TimeSpan WithinInterval { get; set; }

        public string Condition { get; set; }
    }
}
