using System.Windows;
using System.Windows.Controls;
using ClientTool.ViewModels;

namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlNoChangeCode.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlNoChangeCode : UserControl
    {
        public UserControlNoChangeCode()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            APPCenterModel.GetInstance().ResetTab();
        }
    }
}
