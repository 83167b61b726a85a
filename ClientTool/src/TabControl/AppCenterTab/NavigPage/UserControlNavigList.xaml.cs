/*
 * Maps each button on a navigation page to an outside action. Two driver buttons build a download
 * target with DateManager.MakeDownloadJson from a product label and open it. One button only shows
 * the not-implemented notice, and the rest open fixed web pages in the browser.
 */
using ClientTool.Controls;
using ClientTool.Helper;
using System.Windows;
using System.Windows.Controls;
using ClientTool.Views.TabControl.AppCenterTab.CertificatePage;

namespace ClientTool.Views.TabControl.AppCenterTab.NavigPage
{
    /// <summary>
    /// UserControlNavigList.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlNavigList : UserControl
    {
        public UserControlNavigList()
        {
            InitializeComponent();
        }

        private void btnUkey1_Click(object sender, RoutedEventArgs e)
        {
            // A new DateManager is created per click. The label passed in chooses which driver
            // package's download target is built.
            DateManager dateManager = new DateManager();
            CommonHelper.OpenBrowser(dateManager.MakeDownloadJson("龙脉_工具发证延期版"));
        }

        private void btnUkey2_Click(object sender, RoutedEventArgs e)
        {
            DateManager dateManager = new DateManager();
            CommonHelper.OpenBrowser(dateManager.MakeDownloadJson("华申_工具发证延期版"));
        }
        private void btnUkey3_Click(object sender, RoutedEventArgs e)
        {
            // This driver download is a fixed link rather than one built by MakeDownloadJson.
            CommonHelper.OpenBrowser("http://203.0.113.10:9000/website/media/bfecdf80b869468caeac5933b791a5f7.zip");
        }

        private void btnQz_Click(object sender, RoutedEventArgs e)
        {
            // No action here beyond the shared not-implemented notice.
            CommonHelper.ShowNonFunction();
        }

        private void btnXz_Click(object sender, RoutedEventArgs e)
        {
            CommonHelper.OpenBrowser("http://www.portal.example/findByArticleType.html?articleType=11");
        }

        private void btnLogo2_Click(object sender, RoutedEventArgs e)
        {
            CommonHelper.OpenBrowser("http://www.portal.example/index.html");
        }
        private void btnLogo6_Click(object sender, RoutedEventArgs e)
        {
            CommonHelper.OpenBrowser("http://unify.service.example:10070/UnifyOnline/");
        }
    }
}
