using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Providers
{
    /// <summary>
    /// Locates a disc based on the fact that its Volume Label is a parameter.
    /// </summary>
    public class DiscFinder : INotifyPropertyChanged
    {
        private string m_strDiscLabel       = null;
        private static int m_NumInstances   = 0;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscFinder"/> class, 
        /// and sets up a watcher to track media arrival and removal.
        /// </summary>
        public DiscFinder()
        {
            Interlocked.Increment(ref m_NumInstances);
            // Drives are listed before the watcher is built, because the watcher's query is made
            // from this list and is skipped when the list is empty.
            DiscoverCDDrives();
            InitializeEventWatcher();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="DiscFinder"/> class.
        /// </summary>
        ~DiscFinder()
        {
            // A finalizer runs on the finalizer thread and the watcher is static and shared, so it
            // is stopped only when the last DiscFinder is collected.
            if (Interlocked.Decrement(ref m_NumInstances) == 0 && EventWatcher != null)
            {
                EventWatcher.Stop();
                EventWatcher = null;
            }
        }

        /// <summary>
        /// Discovers the CD drives on the current system.
        /// </summary>
        private void DiscoverCDDrives()
        {
            // The drive list is static and filled only once per process, so drives added later are
            // never seen; a failed query leaves it null and the next instance tries again.
            if (CDDrives != null)
                return;
            try
            {
                ManagementScope scope = new ManagementScope();

                ObjectQuery query = new ObjectQuery(
                        "SELECT DeviceID FROM Win32_LogicalDisk WHERE DriveType= 5");

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                ManagementObjectCollection queryCollection = searcher.Get();

                CDDrives = new List<string>();
                foreach (ManagementObject m in queryCollection)
                {
                    // DeviceID holds a drive letter with a colon, for example "E:", and later
                    // becomes both a WQL literal and a DirectoryInfo path.
                    CDDrives.Add(m["DeviceID"].ToString());
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Initializes the event watcher.
        /// </summary>
        private void InitializeEventWatcher()
        {
            try
            {
                // With no optical drives the OR group below would be empty, "()", which is not a
                // valid WQL condition; a watcher that already exists is shared and not built a
                // second time.
                if ((CDDrives == null) || (CDDrives.Count == 0) || (EventWatcher != null))
                    return;

                WqlEventQuery q = new WqlEventQuery();
                // Modification events fire when a property of the drive's instance changes, such
                // as VolumeName on insert or eject; WMI polls for them every WithinInterval.
                q.EventClassName = "__InstanceModificationEvent";
                q.WithinInterval = new TimeSpan(0, 0, 3); //interval is 3 sec

                /* or the logicaldisk is a CD/DVD drive
                 and (the DeviceID is CD1 or DeviceID is CD2 or ....)*/
                q.Condition = @"TargetInstance ISA 'Win32_LogicalDisk' and TargetInstance.DriveType = 5 and (";
                for (int i = 0; i < CDDrives.Count; i++)
                {
                    if (i != 0)
                    {
                        q.Condition += " or ";
                    }

                    // Backslashes and quotes are escaped so that the value stays a WQL string
                    // literal, for example a\'b for a'b.
                    string deviceId = CDDrives[i].Replace("\\", "\\\\").Replace("'", "\\'");
                    q.Condition += "(TargetInstance.DeviceId='"+deviceId+"')";
                }
                q.Condition += ")";

                ManagementScope s = new ManagementScope("root\\CIMV2");

                EventWatcher = new ManagementEventWatcher(s, q);

                EventWatcher.Start();

            }
            catch(Exception )
            {
                // Any failure leaves no watcher at all, so disc events are never raised, though
                // LocateDisc still works when it is called directly.
                EventWatcher = null;
            }
        }

        /// <summary>
        /// Commences handling of disc addition and removal events.
        /// </summary>
        public void BeginHandlingDiscEvents()
        {
            if (EventWatcher != null)
            {
                // Calling this twice attaches the handler twice, so each event then runs
                // LocateDisc and DiscChanged twice; the DiscLabel setter calls it only on the null
                // to non-null change.
                EventWatcher.EventArrived += OnDiscStatusChanged;
            }
        }

        /// <summary>
        /// Stops handling disk addition and removal events.
        /// </summary>
        public void StopHandlingDiscEvents()
        {
            if (EventWatcher != null)
            {
                // The watcher goes on running after this; only this instance's handler is removed
                // from it.
                EventWatcher.EventArrived -= OnDiscStatusChanged;
            }
        }

        /// <summary>
        /// Gets or sets the disc label.
        /// </summary>
        /// <value>The disc label or null</value>
        public string DiscLabel
        {
            get { return m_strDiscLabel; }
            
            set
            {
                // Changing from one non-null label to another keeps the one subscription already
                // made instead of adding a second one.
                if (m_strDiscLabel == null && value != null)
                {
                    BeginHandlingDiscEvents();
                }
                else if (value == null)
                {
                    StopHandlingDiscEvents();
                }
                // The label is stored before LocateDisc runs, because LocateDisc reads DiscLabel.
                m_strDiscLabel = value;

                if (m_strDiscLabel != null)
                {
                    // Setting the label to null leaves DiscPath as it was; it is not cleared.
                    LocateDisc();
                }
            }
        }

        /// <summary>
        /// The path to the located disc.
        /// </summary>
        public string           DiscPath            { get; private set; }

        /// <summary>
        /// Locates the disc. Runs one call at a time, since the WMI thread and the DiscLabel setter
        /// may call it together.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LocateDisc()
        {
            if (DiscLabel == null)
                return;

            try
            {
                ManagementScope scope = new ManagementScope();

                ObjectQuery query = new ObjectQuery(
                        "SELECT DeviceID, VolumeName FROM Win32_LogicalDisk WHERE DriveType= 5");

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                ManagementObjectCollection queryCollection = searcher.Get();

                string devicePath = null;

                foreach (ManagementObject m in queryCollection)
                {
                    // The match is ordinal and case-sensitive; when several drives carry the
                    // label, the last one listed wins.
                    if ((m["VolumeName"] != null) && (m["VolumeName"].ToString().CompareTo(DiscLabel) == 0))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(m["DeviceID"].ToString());
                        // FullName turns "E:" into "E:\", so DiscPath ends with a separator.
                        devicePath = dirInfo.FullName;
                    }
                }

                // Notification happens only on a real change, and becomes null when the disc is
                // gone; a query failure leaves DiscPath and the event untouched.
                if (devicePath != DiscPath)
                {
                    DiscPath = devicePath;
                    NotifyPropertyChanged("DiscPath");
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Called when disc status changes. (ie. it is inserted or removed)
        /// </summary>
        private void OnDiscStatusChanged(object sender, EventArrivedEventArgs e)
        {
            // This runs on a WMI thread, not the UI thread, so PropertyChanged and DiscChanged are
            // raised on that thread.
            LocateDisc();
            // DiscChanged fires on every watched modification, even when DiscPath did not change.
            NotifyDiscChanged();
        }


        /// <summary>
        /// Event for subscribers to watch for disc changes.
        /// </summary>
        public event EventHandler<EventArgs> DiscChanged;

        /// <summary>
        /// Notifies disc changed.
        /// </summary>
        private void NotifyDiscChanged()
        {
            if (DiscChanged != null)
            {
                DiscChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Property change event interface for data binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies a property change so that binding can occur.
        /// </summary>
        /// <param name="info">string representation of the property name.</param>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Gets or sets the event watcher.
        /// </summary>
        /// <value>The event system watch dog.</value>
        private static ManagementEventWatcher EventWatcher { get; set; }

        /// <summary>
        /// Gets or sets the CD drives on this system.
        /// </summary>
        /// <value>The cD drives.</value>
        private static List<string> CDDrives { get; set; }
    }
}
