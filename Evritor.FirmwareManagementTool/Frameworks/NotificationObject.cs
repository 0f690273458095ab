/*
 * Base class for bindable objects: Notify raises PropertyChanged once for each given name, in the
 * order given, and does nothing while no handler is attached; the single-name overload forwards to
 * the array form.
 */
using System.ComponentModel;

namespace Evritor.FirmwareManagementTool.Frameworks
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Notify(params string[] properties)
        {
            if (this.PropertyChanged != null)
            {
                foreach (string property in properties)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
                }
            }
        }

        protected virtual void Notify(string propertyName)
        {
            this.Notify(new string[] { propertyName });
        }
    }
}
