/*
 * Bindable row for the device information list. Each setter stores the value and raises
 * PropertyChanged with that property's name, so the bound cells refresh; text starts black.
 */
using System.Windows.Media;
using ClientTool.ViewModels;

namespace ClientTool.Modules
{
    /// <summary>
    /// 设备信息列表的一行
    /// </summary>
    public class DeviceInfo : ViewModelBase
    {
        private string field;
        private string value;
        private Brush textColor = Brushes.Black;

        public string Field
        {
            get { return field; }
            set { field = value; OnPropertyChanged("Field"); }
        }

        public string Value
        {
            get { return value; }
            // this.value is needed because the setter's implicit value parameter hides the field
            // of the same name.
            set { this.value = value; OnPropertyChanged("Value"); }
        }

        public Brush TextColor
        {
            get { return textColor; }
            set { textColor = value; OnPropertyChanged("TextColor"); }
        }
    }
}
