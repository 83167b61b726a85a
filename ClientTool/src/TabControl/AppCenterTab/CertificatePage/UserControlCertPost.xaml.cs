/*
 * Shows the reapply page. InitData fills in the key name and preloads the authorization code the
 * caller passes in, and the refresh button re-reads the connected key name. The download and
 * tab-reset buttons navigate the same way as on the change page.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
	using ClientTool;
	using ClientTool.Controls;
	using ClientTool.Helper;
	using ClientTool.Properties;
	using ClientTool.ViewModels;
	using System.CodeDom.Compiler;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	
	/// <summary>
	/// 重新网上申请
	/// </summary>
	public partial class UserControlCertPost : UserControl, IComponentConnector
	{
		public UserControlCertPost()
		{
			this.InitializeComponent();
		}

        public void InitData(string authCode)
        {
            this.UkeyName.Text = getDeviceName();
            txt_PostEditCode.Text = authCode; 
        }

        /// <summary>
        /// A null or empty connection name is treated as no key, so the label shows the placeholder
        /// text instead of going blank.
        /// </summary>
        private string getDeviceName()
        {
            string tmpDevname = KeyManager.Instance.GetConnectName();
            if (string.IsNullOrEmpty(tmpDevname)) return "未插入UKey";
            return tmpDevname;
        }

        private void btnRefreshCert_Click(object sender, RoutedEventArgs e)
        {
            this.UkeyName.Text = getDeviceName();
        }

        private void btnRefreshCheck_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnPostCert_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            APPCenterModel aPPCenterModel = base.DataContext as APPCenterModel;
            if (aPPCenterModel != null && aPPCenterModel.JumpControlNavigCommand.CanExecute(null))
            {
                aPPCenterModel.JumpControlNavigCommand.Execute(null);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.txt_PostEditCode.Focus();
        }
        
		private void btnCertChange_Click_1(object sender, RoutedEventArgs e)
		{
			APPCenterModel.GetInstance().ResetTab();
		}
	}
}
