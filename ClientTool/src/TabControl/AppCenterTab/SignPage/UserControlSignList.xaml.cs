/*
 * Fills a fixed list of sign operations and dispatches a click on an entry by comparing its
 * display name with hard-coded strings. The constructor adds three entries, each an icon loaded
 * from a pack URI plus a name, and binds them to SignOperateListBox. The selection handler then
 * runs a MainViewModel command, opens a browser, or shows the not-implemented notice, and finally
 * clears the selection.
 */
using ClientTool.Helper;
using ClientTool.ViewModels;
using ClientTool.Views.TabControl.AppCenterTab.CertificatePage;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ClientTool.Views.TabControl.AppCenterTab.SignPage
{
    /// <summary>
    /// UserControlSignList.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlSignList : UserControl
    {
        /// <summary>
        /// Bound as ItemsSource in the constructor; as an ObservableCollection, entries added or
        /// removed later show in the list without rebinding.
        /// </summary>
        public ObservableCollection<CertificateItem> certificateItems = new ObservableCollection<CertificateItem>();

        public UserControlSignList()
        {
            InitializeComponent();

            // 操作列表
            this.certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/cs.png"), ItemName = "签章测试" });
            this.certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/sq.png"), ItemName = "签章授权" });
            this.certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/cs.png"), ItemName = "金色龙脉签章测试" });

            this.SignOperateListBox.ItemsSource = this.certificateItems;
        }

        private void SignOperateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CertificateItem item = (CertificateItem)this.SignOperateListBox.SelectedValue;
            if (item != null)
            {
                // Matching is by exact ItemName text, so renaming an entry in the constructor also
                // needs the matching branch here changed, or the click falls to the else branch.
                if (item.ItemName == "签章测试")
                {
                    MainViewModel.GetInstance().TestCommand.Execute(null);
                }
                else if (item.ItemName == "签章授权")
                {
                    CommonHelper.OpenBrowser("http://portal.example:10070/UnifyOnline/");
                }
                else if (item.ItemName == "签章升级")
                {
                    CommonHelper.OpenBrowser("http://portal.example:10070/UnifyOnline/");
                }
                else if (item.ItemName == "金色龙脉签章测试")
                {
                    MainViewModel.GetInstance().TestGoldKeyCommand.Execute(null);
                }
                else
                {
                    CommonHelper.ShowNonFunction();
                }
            }

            // Clearing the selection lets the next click on the same entry raise SelectionChanged
            // again; the change re-enters this handler with a null SelectedValue, which the null
            // check skips.
            this.SignOperateListBox.SelectedIndex = -1;
        }
    }
}
