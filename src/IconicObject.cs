using System.Diagnostics.CodeAnalysis;

namespace Providers
{
    /// <summary>
    /// DataObject serving the requirement of all objects to be iconified in our interface.
    /// </summary>
    public class IconicObject : SearchDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IconicObject"/> class.
        /// </summary>
        public IconicObject()
        {
        }
    }
}
