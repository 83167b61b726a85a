/*
 * Code-behind for a read-me view. Its only logic lets callers reset the check box.
 */
using System.Windows;
using System.Windows.Controls;
using ClientTool.Helper;
using ClientTool.ViewModels;
using ClientTool.Controls;



namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlReadMe.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlReadMe : UserControl
    {
        public UserControlReadMe()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets chkBox to unchecked whenever the caller clears this view.
        /// </summary>
        public void  ClearCache()
        {
            chkBox.IsChecked=false;
        }
    }
}
