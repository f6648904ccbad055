// Stands in for the Forguncy host's API: its common utilities.
using System;
using System.ComponentModel;
using System.Globalization;

namespace CommonUtilities
{
    public static class SuperConverter
    {
        public static T Convert<T>(object value)
        {
            if (value is T typed)
            {
                return typed;
            }
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public abstract class PropertyChangedObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
