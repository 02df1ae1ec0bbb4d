/*
 * Base for bindable objects. OnPropertyChanged raises PropertyChanged with the given name, after a
 * check that the name is a public property of the runtime type; that check is compiled only into
 * DEBUG builds.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace BundleGUI
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without DEBUG defined. In
        /// debug builds a misspelled name triggers Debug.Fail.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                Debug.Fail("Invalid property name: " + propertyName);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            VerifyPropertyName(propertyName);
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave it invoking null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion
    }
}
