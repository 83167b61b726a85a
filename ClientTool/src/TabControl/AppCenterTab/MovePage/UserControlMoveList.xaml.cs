/*
 * Shows two fixed mobile options as image-and-name items. Picking either one only shows the
 * not-implemented notice, and the selection is then cleared so the list behaves like a set of
 * buttons.
 */
using ClientTool.Helper;
using ClientTool.Views.TabControl.AppCenterTab.CertificatePage;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views.TabControl.AppCenterTab.MovePage
{
    /// <summary>
    /// UserControlMoveList.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlMoveList : UserControl
    {
        /// <summary>
        /// Bound as the ListBox's ItemsSource. Being observable, any items added later also appear
        /// in the list.
        /// </summary>
        public ObservableCollection<CertificateItem> certificateItems = new ObservableCollection<CertificateItem>();
        public UserControlMoveList()
        {
            InitializeComponent();
            certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/ssjd.png"), ItemName = "手机盾" });
            certificateItems.Add(new CertificateItem() { ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/xcx.png"), ItemName = "微信小程序" });
            MoveOperateListBox.ItemsSource = certificateItems;
        }

        private void MoveOperateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MoveOperateListBox.SelectedIndex != -1)
            {
                CommonHelper.ShowNonFunction();
            }
            // Resetting to -1 raises SelectionChanged again, which the -1 check ignores. Without
            // the reset, clicking the same item twice would not fire the handler.
            MoveOperateListBox.SelectedIndex = -1;
        }
    }
}
