/*
 * Base for the models that raises PropertyChanged for a named property.
 */
using System.ComponentModel;

namespace AirMotor.Model.Base
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Does nothing while no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
