/*
 * Certificate page that only loads its XAML layout and inherits the back handler.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlCertUnlock.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlCertUnlock : UserControlBackPage
    {
        public UserControlCertUnlock()
        {
            InitializeComponent();
        }
    }
}
