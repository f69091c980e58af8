// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
namespace System.Management
{
    /// <summary>
    /// Tells of one watched change.
    /// </summary>
    public class EventArrivedEventArgs : EventArgs
    {
    }
}
