// Stand-in for WMI (System.Management): Win32_LogicalDisk instances come from the file named by the
// environment variable WMI_LOGICAL_DISKS, one drive a line: DeviceID|DriveType|VolumeName.
using System.Collections.Generic;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// Reads the drives file every WithinInterval and raises EventArrived for each drive whose line
    /// changed and whose DeviceId the query's Condition names.
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery m_query;
        private Dictionary<string, string> m_disks;
        private Timer m_timer;

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
            m_query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            m_disks = ReadDisks();
            m_timer = new Timer(OnInterval, null, m_query.WithinInterval, m_query.WithinInterval);
        }

        public void Stop()
        {
            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }
        }

        private void OnInterval(object state)
        {
            Dictionary<string, string> disks = ReadDisks();
            HashSet<string> deviceIds = new HashSet<string>(disks.Keys);
            deviceIds.UnionWith(m_disks.Keys);
            foreach (string deviceId in deviceIds)
            {
                string oldLine, newLine;
                m_disks.TryGetValue(deviceId, out oldLine);
                disks.TryGetValue(deviceId, out newLine);
                string literal = "DeviceId='" + deviceId.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                if (oldLine != newLine && m_query.Condition.IndexOf(literal, StringComparison.OrdinalIgnoreCase) >= 0)
                    EventArrived?.Invoke(this, new EventArrivedEventArgs());
            }
            m_disks = disks;
        }

        private static Dictionary<string, string> ReadDisks()
        {
            Dictionary<string, string> disks = new Dictionary<string, string>();
            foreach (string line in ManagementObjectSearcher.ReadDiskLines())
                disks[line.Split('|')[0]] = line;
            return disks;
        }
    }
}
