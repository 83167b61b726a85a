/*
 * Certificate page that only loads its XAML; its back handler is inherited.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlNoUnlock.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlNoUnlock : UserControlBackPage
    {
        public UserControlNoUnlock()
        {
            InitializeComponent();
        }
    }
}
