using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Providers
{
    /// <summary>
    /// A mapping of the database of discs supported by this application.
    /// </summary>
    public class MediaCollection : Collection<Disc>
    {
    }

    /// <summary>
    /// Individual disc representation.
    /// </summary>
    public class Disc
    {
        #region Members

        /// <summary>
        /// The user visible disc label, as viewed in windows explorer.
        /// </summary>
        /// <value>The label.</value>
        [XmlAttribute]
        public string Label
        {
            // Compared exactly, including case, with the drive's volume name when a disc is being
            // looked for.
            get;
            set;
        }

        /// <summary>
        /// The disc name without a leading subscript.
        /// </summary>
        /// <value>The short name.</value>
        [XmlAttribute]
        public string ShortName
        {
            get;
            set;
        }

        /// <summary>
        /// The disc name, with a leading subscript.
        /// </summary>
        /// <value>The long name.</value>
        [XmlAttribute]
        public string LongName
        {
            get;
            set;
        }

        /// <summary>
        /// A unique identifier to categorize the disc.
        /// </summary>
        /// <value>The GUID.</value>
        [XmlAttribute]
        public Guid Guid
        {
            // Written as an XML attribute in the Guid's standard string form.
            get;
            set;
        }

        /// <summary>
        /// The database name that this disc is categorized under. 
        /// This is also used to declare all the objects in a database 
        /// in a class with a static constructor.
        /// </summary>
        /// <value>The database.</value>
        [XmlAttribute]
        public string Database
        {
            // Free text; nothing in this class checks it against any list of databases.
            get;
            set;
        }

        #endregion
    }
}
