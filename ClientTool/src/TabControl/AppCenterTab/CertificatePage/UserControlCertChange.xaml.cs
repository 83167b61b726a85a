/*
 * Drives the certificate change page. It shows the common name read from the inserted key and asks
 * for a change authorization code. The change button then calls the certificate service, installs
 * the returned signing and encryption certificates on the key, and reports the install back to the
 * service. Each step that can fail shows a prompt and returns, usually putting focus back on the
 * code box. Any exception, including a reply that is not JSON or lacks a field, is logged together
 * with the last response text. Moving to the driver download page goes through the
 * JumpControlNavigCommand of the APPCenterModel set as DataContext.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
	using System;
	using System.CodeDom.Compiler;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using ClientTool;
	using ClientTool.Controls;
	using ClientTool.Helper;
	using ClientTool.Properties;
	using ClientTool.ViewModels;
	using Newtonsoft.Json.Linq;
	
	
	/// <summary>
	/// UserControlCertChange.xaml 的交互逻辑
	/// </summary>
	public partial class UserControlCertChange : UserControl, IComponentConnector
	{
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = false, SetLastError = true)]
		public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
		public UserControlCertChange()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Fills the store-name combo with the certificate common name from the key reader. When no
		/// key is present, the combo is left empty and the user is asked to insert one, so the
		/// change button still runs its own device check.
		/// </summary>
		private void LoadStoreName()
		{
			this.cm_storeName.Items.Clear();
			if (KeyManager.Instance.IsDeviceState())
			{
				this.cm_storeName.Items.Add(KeyManager.Instance.KeyReader.GetCN(true));
				this.cm_storeName.SelectedIndex = 0;
				this.txt_PostPoneCode.Focus();
			}
			else
			{
				MessageBoxView.Show("提示", "请插入ukey！", null, false, "取消", "确定");
			}
		}
		
		/// <summary>
		/// Navigates only when the DataContext is an APPCenterModel and its command currently
		/// allows execution; otherwise the click does nothing.
		/// </summary>
		private void btnDownload_Click(object sender, RoutedEventArgs e)
		{
			APPCenterModel aPPCenterModel = base.DataContext as APPCenterModel;
			if (aPPCenterModel != null && aPPCenterModel.JumpControlNavigCommand.CanExecute(null))
			{
				aPPCenterModel.JumpControlNavigCommand.Execute(null);
			}
		}
		
		private void btnRefreshCert_Click(object sender, RoutedEventArgs e)
		{
			this.LoadStoreName();
		}
		
		/// <summary>
		/// Each load re-reads the key name and clears any code left from an earlier visit.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.LoadStoreName();
			this.txt_PostPoneCode.Text = "";
			// When the driver prompt returns true, the page navigates the same way the download
			// button does.
			bool? result = MessageBoxView.Show("提示", "您好，为确保证书签发操作顺利，请先安装最新驱动程序，谢谢!", null, true, "已安装", "去下载");
			if (result.Value)
			{
				APPCenterModel aPPCenterModel = base.DataContext as APPCenterModel;
				if (aPPCenterModel != null && aPPCenterModel.JumpControlNavigCommand.CanExecute(null))
				{
					aPPCenterModel.JumpControlNavigCommand.Execute(null);
				}
			}
		}
		
		private void cm_storeName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.txt_PostPoneCode.Focus();
		}

        /// <summary>
        /// 证书变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCertChange_Click(object sender, RoutedEventArgs e)
        {
            string cert_id = string.Empty;
            string authorizationCode = this.txt_PostPoneCode.Text.Trim();
            string csrCode = string.Empty;
            string publicCodeBase64 = string.Empty;
            string postData = string.Empty;
            string htmlRet = string.Empty;
            // 获取证书信息
            string certNo = TopCertManager.serialNumber(true);
            string curDriverName = KeyManager.Instance.GetConnectName();
            string downloadFileName = certNo + "_" + authorizationCode + ".json";
            string downAuhCodeFileName = certNo + "_" + authorizationCode + "_postData.json";
            string curPath = AppDomain.CurrentDomain.BaseDirectory; //给出当前程序的位置
            string targePath = System.IO.Path.Combine(curPath, downloadFileName);
            string postDataPath = System.IO.Path.Combine(curPath, downAuhCodeFileName);

            JObject jOb = null;
            // These first endpoint values are always replaced: testModel selects the test host and
            // otherwise the production host is used, so only the branch below decides which
            // service is called.
            string certGetTransferSrv = "http://172.18.20.2:8090/business/serviceUpdate/getCert";
            string ServiceTransferCheckSrv = "http://172.18.20.2:8090/UnifyOnline/business/servicePost/codePost?";
            string SelectCertSrv = "http://172.18.20.2:8090/UnifyOnline/business/cs/selectCert?";
            string ServiceTransferSrv = "http://172.18.20.2:8090/UnifyOnline/business/servicePost/postSuccess?";
            if (CommonData.testModel)
            {
                certGetTransferSrv = "http://172.18.20.2:8090/UnifyOnline/business/serviceUpdate/getCert";
                ServiceTransferCheckSrv = "http://172.18.20.2:8090/UnifyOnline/business/serviceUpdate/updateCert";
                SelectCertSrv = "http://172.18.20.2:8090/UnifyOnline/business/cs/selectCert?";
                ServiceTransferSrv = "http://172.18.20.2:8090/UnifyOnline/business/serviceUpdate/updateSuccess?";
            }
            else
            {
                certGetTransferSrv = "https://certsvc.example:10070/UnifyOnline/business/serviceUpdate/getCert";
                ServiceTransferCheckSrv = "https://certsvc.example:10070/UnifyOnline/business/serviceUpdate/updateCert";
                SelectCertSrv = "https://certsvc.example:10070/UnifyOnline/business/cs/selectCert?";
                ServiceTransferSrv = "https://certsvc.example:10070/UnifyOnline/business/serviceUpdate/updateSuccess?";
            }
            try
            {
                // Preconditions are checked in order (key present, certificates listed, non-empty
                // code, CSR generated) before any network call, and each failure prompts and
                // returns.
                if (!KeyManager.Instance.IsDeviceState())
                {
                    MessageBoxView.Show("提示", "请插入key。", null, false, "取消", "确定");
                    this.txt_PostPoneCode.Focus();
                    return;
                }
                else
                {
                    if (!KeyManager.Instance.IsCerList())
                    {

                        MessageBoxView.Show("提示", "未获取到证书信息。", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }

                    if (string.IsNullOrEmpty(authorizationCode))
                    {

                        MessageBoxView.Show("提示", "变更授权码不能为空。", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;

                    }
                    // 重新申请证书获取相关信息 
                    csrCode = TopCertManager.GenCsrByCert(true);
                    // The CSR built from the current certificate is sent only in the updateCert
                    // request on the 112 path.
                    if (string.IsNullOrEmpty(csrCode))
                    {
                        MessageBoxView.Show("提示", "申请证书失败。", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }

                    postData = "{\"certSn\":\"" + certNo + "\"}";
                    // The code in this first reply chooses the path. 112 leads to the
                    // authorization-code branch below, while 201 and 200 end with a prompt. 111
                    // keeps this reply, whose object supplies both cert_id and the certificate
                    // data read after the branch.
                    htmlRet = ClientTool.Helper.HttpHelper.PostDataGetHtml(certGetTransferSrv, postData, false);
                    jOb = JObject.Parse(htmlRet);

                    // Any other code also falls through to the Base64 step and then to the final
                    // code check, where it is reported with the reply's msg.
                    if (jOb["code"].ToString() != "112")
                    {
                        

                        // 签发后更新数据 获取changid
                        if (jOb["code"].ToString() == "201")
                        {
                            MessageBoxView.Show("提示", "证书信息未添加至营业厅，不能进行在线业务！", null, false, "取消", "确定");
                            return;
                        }
                        else if (jOb["code"].ToString() == "200")
                        {

                            MessageBoxView.Show("提示", "您的证书还没有提交变更申请，请申请后继续操作。", null, false, "取消", "确定");
                            return;
                        }
                        else if (jOb["code"].ToString() == "111"){
                            // Worked case: a getCert reply with code 111 skips the whole 112
                            // branch, so the install step below reads certSignbufp7, installId and
                            // the rest from this same reply.
                            cert_id = jOb["object"]["cert"]["certId"].ToString();
                        }
                        // 旧密码箱公密证书base64
                        publicCodeBase64 = TopCertManager.toBase64(true);
                        if (string.IsNullOrEmpty(publicCodeBase64))
                        {
                            MessageBoxView.Show("提示", "获取证书Base64失败。", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        } 
                    }
                    else
                    {
                        // 证书变更需要授权码验证
                        // 拿证书id
                        htmlRet = ClientTool.Helper.HttpHelper.PostDataGetHtml(SelectCertSrv, postData, true);
                        // A network failure is recognised when the helper's returned text contains
                        // "Network error". That text is shown as is instead of being parsed.
                        if (htmlRet.Contains("Network error")){
                            MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        jOb = JObject.Parse(htmlRet);
                        if (jOb["code"].ToString() == "200")
                        {
                            cert_id = jOb["certId"].ToString();
                        }
                        else {
                            MessageBoxView.Show("提示", jOb["msg"].ToString(), null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        if (string.IsNullOrEmpty(cert_id))
                        {

                            MessageBoxView.Show("提示", "获取证书ID失败。", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        // 密码箱公密证书base64
                        publicCodeBase64 = TopCertManager.toBase64(true);
                        if (string.IsNullOrEmpty(publicCodeBase64))
                        {
                            MessageBoxView.Show("提示", "获取证书Base64失败。", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }


                        // The update request carries the id, the trimmed code, the new CSR and the
                        // old public-key Base64. Its reply replaces jOb and is what the final code
                        // check and the install step read.
                        postData = "{\"certId\":\"" + cert_id + "\",\"authCode\":\"" + authorizationCode + "\",\"csr\":\"" + csrCode + "\",\"oldPKInfo\":\"" + publicCodeBase64 + "\"}";
                        htmlRet = ClientTool.Helper.HttpHelper.PostDataGetHtml(ServiceTransferCheckSrv, postData, false);
                        if (htmlRet.Contains("Network error"))
                        {
                            MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        jOb = JObject.Parse(htmlRet);  
                    }
                    // Both paths meet here. A 200 can only come from the updateCert reply, because
                    // a getCert 200 already returned; a 111 can come from either reply.
                    if (jOb["code"].ToString() == "200" || jOb["code"].ToString() == "111")
                    {
                        string certSignbufp7 = jOb["object"]["certSignbufp7"].ToString();
                        string certSignbuf = jOb["object"]["certSignbuf"].ToString();
                        string certKmcbuf = jOb["object"]["certKmcbuf"].ToString();
                        string certKmcrep1 = jOb["object"]["certKmcrep1"].ToString();
                        string install_id = jOb["object"]["installId"].ToString();
                        string authcodeId = jOb["object"]["authcode"]["authcodeId"].ToString();
                        string userFjno = jOb["object"]["cert"]["userFjno"].ToString();
                        string userName = jOb["object"]["cert"]["userName"].ToString();
                        // The signing certificate is installed before the encryption one. If
                        // either install fails, the method returns before the success endpoint is
                        // called.
                        if (!TopCertManager.InstallSignCert(certSignbufp7))
                        {
                            MessageBoxView.Show("提示", "安装签名证书失败。", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        if (!TopCertManager.InstallEncCert(certSignbuf, certKmcbuf, certKmcrep1))
                        {
                            MessageBoxView.Show("提示", "安装加密证书失败。", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        // The success endpoint ends with "?", so appending forms the query string;
                        // for example, installId 42 gives ...updateSuccess?installId=42.
                        ServiceTransferSrv = ServiceTransferSrv + "installId=" + install_id;
                        htmlRet = ClientTool.Helper. HttpHelper.GetDataGetHtml(ServiceTransferSrv);
                        if (htmlRet.Contains("Network error"))
                        {
                            MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        jOb = JObject.Parse(htmlRet);
                        // A non-success reply here comes after both certificates were installed,
                        // so the user is told to contact support and shown the service's msg.
                        if (jOb["code"].ToString() != "200" && jOb["code"].ToString() != "111")
                        {
                            MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + jOb["msg"].ToString() + ")", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                        MessageBoxView.Show("提示", "证书变更安装成功! 证书名： " + userName + "       统一社会信用代码：" + userFjno, null, false, "取消", "确定");
                    }
                    else
                    {
                        MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + jOb["msg"].ToString() + ")", null, false, "取消", "确定");
                    }
                }
            }
            catch (Exception ex)
            {
                // htmlRet holds the most recent response at the time of failure, so the log shows
                // which reply could not be parsed or lacked a field.
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + ",htmlRet = " + htmlRet, ex);
                MessageBoxView.Show("提示", "系统异常，请联系人工客服。", null, false, "取消", "确定");
            }
        }
		
		/// <summary>
		/// Resets the tab through the APPCenterModel singleton, not through the DataContext as the
		/// download button does.
		/// </summary>
		private void btnCertChange_Click_1(object sender, RoutedEventArgs e)
		{
			APPCenterModel.GetInstance().ResetTab();
		}
	}
}
