using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Providers
{
    /// <summary>
    /// The mechanism driving dynamically generated information visible to a UI.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Portions of SearchDataSource will have instantiated objects.")]
    public class SearchDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Property change event interface for data binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies a property change on the Dynamic Dictionary to the UI.
        /// </summary>
        /// <param name="info">Notification information string.</param>
        public void NotifyPropertyChanged(string info)
        {
            // Every handler is called synchronously on the calling thread, which for thumbnails
            // can be a background thread.
            if (PropertyChanged != null)
            {
                // The name must match a bound property exactly, for example "Thumbnail", or
                // bindings will not refresh.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
