// Stand-in for the maker's utility library (Cyrofen.Utilities): only the members the providers call.
using System;
using System.IO;

namespace Cyrofen.Utilities
{
    /// <summary>
    /// Facts about the installed application.
    /// </summary>
    public class AppBoxInfo
    {
        private static readonly AppBoxInfo m_instance = new AppBoxInfo();

        public static AppBoxInfo GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// The installed content: the folder Content beside the application.
        /// </summary>
        public string AppInstalledContentDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"); }
        }
    }
}
