/*
 * Base for certificate pages with a back button: the handler resets the APP center model's tab, so
 * derived XAML pages can wire btnBack to it.
 */
using System.Windows;
using System.Windows.Controls;
using ClientTool.ViewModels;

namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// 证书解锁及"条件不满足"页面的基类：返回按钮回到证书列表
    /// </summary>
    public class UserControlBackPage : UserControl
    {
        protected void btnBack_Click(object sender, RoutedEventArgs e)
        {
            APPCenterModel.GetInstance().ResetTab();
        }
    }
}
