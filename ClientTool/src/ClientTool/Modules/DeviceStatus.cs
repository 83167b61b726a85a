/*
 * Bindable device status: a description that starts as the no-key text, and two hint visibilities,
 * one for an expired certificate needing extension and one for a normal certificate. Both hints
 * stay Hidden until set. Each setter raises PropertyChanged.
 */
using System.Windows;
using ClientTool.ViewModels;

namespace ClientTool.Modules
{
    /// <summary>
    /// 设备状态：设备编号描述，证书过期（需延期）或正常的提示
    /// </summary>
    public class DeviceStatus : ViewModelBase
    {
        private string description = "设备编号: 未检测到USBKey";
        private Visibility certificateTry = Visibility.Hidden;
        private Visibility certificateNormal = Visibility.Hidden;

        public string Description
        {
            get { return description; }
            set { description = value; OnPropertyChanged("Description"); }
        }

        public Visibility CertificateTry
        {
            get { return certificateTry; }
            set { certificateTry = value; OnPropertyChanged("CertificateTry"); }
        }

        public Visibility CertificateNormal
        {
            get { return certificateNormal; }
            set { certificateNormal = value; OnPropertyChanged("CertificateNormal"); }
        }
    }
}
