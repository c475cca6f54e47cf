// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

using System.ComponentModel;

namespace VALMELOR.Foundation.MVVM
{
    /// <summary>
    /// A base class for models that report changes of their properties.
    /// </summary>
    public class ObservableModel : INotifyPropertyChanged
    {
        /// <summary>Raised when a property value changes.</summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Raises <see cref="PropertyChanged"/> for the named property.</summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
