/*
 * Bindable progress state for the inspection page: three text fields and a bar value. Each setter
 * stores the value and raises PropertyChanged with its own name. BarValue has no range check, so
 * callers must use the scale the bound bar expects.
 */
using ClientTool.ViewModels;

namespace ClientTool.Modules
{
    /// <summary>
    /// 检测页的进度
    /// </summary>
    public class InspectProcess : ViewModelBase
    {
        private string _txtName;
        private string _txtContent;
        private string _txtComplete;
        private double _barValue;

        public string TxtName
        {
            get { return _txtName; }
            set { _txtName = value; OnPropertyChanged("TxtName"); }
        }

        public string TxtContent
        {
            get { return _txtContent; }
            set { _txtContent = value; OnPropertyChanged("TxtContent"); }
        }

        public string TxtComplete
        {
            get { return _txtComplete; }
            set { _txtComplete = value; OnPropertyChanged("TxtComplete"); }
        }

        public double BarValue
        {
            get { return _barValue; }
            set { _barValue = value; OnPropertyChanged("BarValue"); }
        }
    }
}
