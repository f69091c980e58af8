// Stand-in for the maker's utility library (Cyrofen.Utilities): only the members the providers call.
using System.Net.NetworkInformation;

namespace Cyrofen.Interop
{
    /// <summary>
    /// Tells whether the machine has a network connection.
    /// </summary>
    public class InternetMonitor
    {
        private static readonly InternetMonitor m_instance = new InternetMonitor();

        public static InternetMonitor GetInstance()
        {
            return m_instance;
        }

        public bool IsInternetConnected
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
