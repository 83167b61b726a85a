/*
 * Lists two self-service entries, order lookup and new certificate application. Choosing either
 * one opens the same online service portal in the browser.
 */
using ClientTool.Helper;
using ClientTool.Views.TabControl.AppCenterTab.CertificatePage;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views.TabControl.AppCenterTab.SelfPage
{
    /// <summary>
    /// UserControlSelfService.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlSelfService : UserControl
    {
        /// <summary>
        /// Filled once in the constructor with two items and bound as the ListBox's ItemsSource.
        /// </summary>
        public ObservableCollection<CertificateItem> certificateItems = new ObservableCollection<CertificateItem>();
        public UserControlSelfService()
        {
            InitializeComponent();
            certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/ssjd.png"), ItemName = "订单查询" });
            certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/xcx.png"), ItemName = "证书新办" });
            SelfServiceListBox.ItemsSource = certificateItems;
        }

        private void SelfServiceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelfServiceListBox.SelectedIndex != -1)
            {
                CommonHelper.OpenBrowser("http://unify.service.example:10070/UnifyOnline/");
            }
            // Clearing the selection lets the same entry be clicked again. The second
            // SelectionChanged this raises is skipped by the -1 check.
            SelfServiceListBox.SelectedIndex = -1;
        }
    }
}
