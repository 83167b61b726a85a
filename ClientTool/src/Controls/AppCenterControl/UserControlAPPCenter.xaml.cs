/*
 * Hosts the APP center pages with the model singleton as data context. On each tab change, the
 * page host's content is rebound to the model property named by the selected tab's Tag.
 */
using System.Windows.Controls;
using System.Windows.Data;
using ClientTool.ViewModels;
using ClientTool.Views.TabControl.AppCenterTab.NavigPage;

namespace ClientTool.Controls.AppCenterControl
{
    /// <summary>
    /// UserControlAPPCenter.xaml 的交互逻辑：APP中心的证书、签章、移动、智慧终端、自助服务页面
    /// </summary>
    public partial class UserControlAPPCenter : UserControl
    {
        public UserControlAPPCenter()
        {
            InitializeComponent();
            DataContext = APPCenterModel.GetInstance();
        }

        /// <summary>
        /// 切换到第 index 个页面（3 为智慧终端）
        /// </summary>
        public void SetTabSel(int index)
        {
            tabControl.SelectedIndex = index;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem tab = tabControl.SelectedItem as TabItem;
            if (tab != null)
            {
                // 证书管理停在智慧终端页面（驱动跳转）时回到证书列表
                APPCenterModel model = APPCenterModel.GetInstance();
                // Resets only for the certificate tab, and only while its page is the navigation
                // list; the reset runs before the rebinding below.
                if ((string)tab.Tag == "CertificatePage" && model.CertificatePage is UserControlNavigList)
                {
                    model.ResetTab();
                }
                // Tag must hold a property name of the model, such as CertificatePage; a wrong
                // name leaves the host empty instead of throwing.
                pageHost.SetBinding(ContentControl.ContentProperty, new Binding((string)tab.Tag));
            }
        }
    }
}
