/*
 * Base for bindable models: OnPropertyChanged raises PropertyChanged with the given name, and does
 * nothing when no handler is attached.
 */
using System.ComponentModel;

namespace ClientTool.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
