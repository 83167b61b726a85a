/*
 * Runs the postponement of a key device's certificate. On load it fills the store combo with the
 * key's certificate name and offers to open the driver download page through the view model's
 * navigation command. The postpone button checks the key, its certificate list and the entered
 * code, then asks the server for the code's state. For state "1" it builds a CSR from the existing
 * certificate, installs the returned signing and encryption certificates, reports the install, may
 * update the key license, and then confirms the code; state "2" only updates the license and
 * confirms the code. Any exception is logged with the last server reply and shown as a generic
 * error.
 */
using ClientTool.Controls;
using ClientTool.Helper;
using ClientTool.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// Interaction logic for UserControlPostPone.xaml
    /// </summary>
    public partial class UserControlPostPone : UserControl
    {
        public UserControlPostPone()
        {
            this.InitializeComponent();
        }

        #region 安装程序

        /// <summary>
        /// Kernel32 imports for switching off file system redirection in a 32-bit process on 64-bit
        /// Windows; the value that comes back through the ref parameter is what must be passed to
        /// Wow64RevertWow64FsRedirection to switch it back on.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        #endregion

        /// <summary>
        /// Rebuilds the combo from scratch, so repeated refreshes never pile up entries. With no
        /// key device the combo stays empty. With a key, the one CN entry is selected and focus
        /// moves to the code box.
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
        }

        /// <summary>
        /// Runs the view model's navigation command only when the DataContext is an APPCenterModel
        /// and the command reports it can execute; otherwise the click does nothing.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            APPCenterModel cf = this.DataContext as APPCenterModel;
            if (cf != null)
            {
                if (cf.JumpControlNavigCommand.CanExecute(null))
                {
                    cf.JumpControlNavigCommand.Execute(null);
                }
            }
        }

        private void btnRefreshCert_Click(object sender, RoutedEventArgs e)
        {
            this.LoadStoreName();
        }

        /// <summary>
        /// Runs on every load, so the certificate name is re-read and the code box is emptied each
        /// time the page is shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadStoreName();
            this.txt_PostPoneCode.Text = "";

            // The driver prompt navigates only when the dialog returns true, using the same
            // guarded command call as btnDownload_Click.
            if (MessageBoxView.Show("提示", "您好，为确保证书签发操作顺利，请先安装最新驱动程序，谢谢!", null, true, "已安装", "去下载").Value)
            {
                APPCenterModel cf = this.DataContext as APPCenterModel;
                if (cf != null)
                {
                    if (cf.JumpControlNavigCommand.CanExecute(null))
                    {
                        cf.JumpControlNavigCommand.Execute(null);
                    }
                }
            }

        }

        private void cm_storeName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.txt_PostPoneCode.Focus();
        }

        /// <summary>
        /// Runs the whole postponement as one sequential chain of blocking HTTP calls. Each failure
        /// shows a message, puts focus back in the code box and returns, so later steps run only
        /// after every earlier step has succeeded.
        /// </summary>
        private void btnPostPone_Click(object sender, RoutedEventArgs e)
        {
            string certId = string.Empty;
            string authCode = this.txt_PostPoneCode.Text.Trim();
            string csrRep = string.Empty;
            string base64Rep = string.Empty;
            string jsonData = string.Empty;
            string htmlRet = string.Empty;
            string signType = string.Empty;
            string codeState = string.Empty;
            string certSn = string.Empty;

            // Set only when the state "1" path runs a license update; it decides whether the extra
            // seal success message is shown.
            bool bLicUpdate = false;
            JObject json = null;

            string url = "http://203.0.113.2:8090/UnifyOnline/business/servicePost/codePost?";
            string url1 = "http://203.0.113.2:8090/UnifyOnline/business/cs/selectCert?";
            string url2 = "http://203.0.113.2:8090/UnifyOnline/business/servicePost/postSuccess?";
            string url3 = "http://203.0.113.2:8090/UnifyOnline/business/servicePost/codeSealSuccess?";
            string url4 = "http://203.0.113.2:8090/UnifyOnline/business/cs/getSealState?";
            string url5 = "http://203.0.113.2:8090/UnifyOnline/business/cs/getCodeSate?";
            string url6 = "http://203.0.113.2:8090/UnifyOnline/business/cs/selectCertAndCode";

            // CommonData.testModel chooses between the development and production endpoint sets;
            // both branches assign all seven URLs.
            if (CommonData.testModel)
            {
                //开发
                url = "http://203.0.113.2:8090/UnifyOnline/business/servicePost/codePost?";
                url1 = "http://203.0.113.2:8090/UnifyOnline/business/cs/selectCert?";
                url2 = "http://203.0.113.2:8090/UnifyOnline/business/servicePost/postSuccess?";
                url3 = "http://203.0.113.2:8090/UnifyOnline/business/servicePost/codeSealSuccess?";
                url4 = "http://203.0.113.2:8090/UnifyOnline/business/cs/getSealState?";
                url5 = "http://203.0.113.2:8090/UnifyOnline/business/cs/getCodeSate?";
                url6 = "http://203.0.113.2:8090/UnifyOnline/business/cs/selectCertAndCode?";
            }
            else
            {
                //生产环境
                url = "https://certservice.example:10070/UnifyOnline/business/servicePost/codePost?";
                url1 = "https://certservice.example:10070/UnifyOnline/business/cs/selectCert?";
                url2 = "https://certservice.example:10070/UnifyOnline/business/servicePost/postSuccess?";
                url3 = "https://certservice.example:10070/UnifyOnline/business/servicePost/codeSealSuccess?";
                url4 = "https://certservice.example:10070/UnifyOnline/business/cs/getSealState?";
                url5 = "https://certservice.example:10070/UnifyOnline/business/cs/getCodeSate?";
                url6 = "https://certservice.example:10070/UnifyOnline/business/cs/selectCertAndCode?";
            }

            try
            {
                // Checks run in order: key present, certificate list readable, code not empty.
                // Each one returns before any network call is made.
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
                    else if (string.IsNullOrEmpty(authCode))
                    {
                        MessageBoxView.Show("提示", "延期码不能为空。", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                }
                // The key's serial number identifies the certificate in the state, certificate,
                // install-report and seal-state requests.
                certSn = KeyManager.Instance.KeyReader.GetCASerialNumber(true);

                // The JSON is built by concatenation. For example, certSn "AB12" and code "X9"
                // give {"certSn":"AB12","authCode":"X9"}.
                jsonData = "{\"certSn\":\"" + certSn + "\",\"authCode\":\"" + authCode + "\"}";
                htmlRet = HttpHelper.PostDataGetHtml(url5, jsonData, true);
                // A network failure is detected by the "Network error" text in the returned
                // string, not by an exception, and that text is shown to the user as is.
                if (htmlRet.Contains("Network error"))
                {
                    MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                    this.txt_PostPoneCode.Focus();
                    return;
                }
                else
                {
                    json = JObject.Parse(htmlRet);
                    // "code" is compared as a string. Any value other than "200" shows the
                    // server's msg and stops.
                    if (json["code"].ToString() == "200")
                    {
                        codeState = json["codeState"].ToString();
                        LogHelper.WriteLog(MethodInfo.GetCurrentMethod().Name + ",codeState = " + codeState);
                    }
                    else
                    {
                        MessageBoxView.Show("提示", json["msg"].ToString(), null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                }

                // codeState picks the path: "1" renews and installs certificates, "2" only updates
                // the license, and any other value is reported as an already used code.
                if (codeState.Equals("1"))
                {
                    jsonData = "{\"certSn\":\"" + certSn + "\"}";
                    // Looks up the certificate ID for the serial number; it becomes certId in the
                    // renewal request.
                    htmlRet = HttpHelper.PostDataGetHtml(url1, jsonData, true);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                    else
                    {
                        json = JObject.Parse(htmlRet);
                        if (json["code"].ToString() == "200")
                        {
                            certId = json["certId"].ToString();
                        }
                        else
                        {
                            MessageBoxView.Show("提示", json["msg"].ToString(), null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                    }

                    // A 200 reply can still carry an empty certId, so this separate check stops
                    // before a CSR is generated.
                    if (string.IsNullOrEmpty(certId))
                    {
                        MessageBoxView.Show("提示", "获取证书ID失败。", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }

                    json = JObject.Parse(htmlRet);
                    // The CSR and the Base64 text from toBase64 are sent as csr and oldPKInfo in
                    // the renewal request. An empty result from either stops the flow.
                    csrRep = TopCertManager.GenCsrByCert(true);
                    if (string.IsNullOrEmpty(csrRep))
                    {
                        MessageBoxView.Show("提示", "申请证书失败。", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                    else
                    {
                        base64Rep = TopCertManager.toBase64(true);
                        if (string.IsNullOrEmpty(base64Rep))
                        {
                            MessageBoxView.Show("提示", "获取证书Base64失败。", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                    }

                    jsonData = "{\"certId\":\"" + certId + "\",\"authCode\":\"" + authCode + "\",\"csr\":\"" + csrRep + "\",\"oldPKInfo\":\"" + base64Rep + "\"}";
                    htmlRet = HttpHelper.PostDataGetHtml(url, jsonData, false);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                    else
                    {
                        json = JObject.Parse(htmlRet);
                        if (json["code"].ToString() == "200")
                        {
                            // JObject indexers return null for missing keys, so a reply without
                            // any of these fields makes ToString throw, and the catch block below
                            // handles it.
                            string dataFile = json["object"]["certSignbufp7"].ToString(); //证书签名p7 json["object"]["certSignbufp7"]
                            string encSignBuf = json["object"]["certSignbuf"].ToString();  //证书加密签名
                            string encKmcBuf = json["object"]["certKmcbuf"].ToString(); //证书加密kmc
                            string encRep1 = json["object"]["certKmcrep1"].ToString(); //证书加密kmcrep1
                            string installId = json["object"]["installId"].ToString(); //installId用于发送服务器重装标识(完成回调)
                            string authcodeId = json["object"]["authcode"]["authcodeId"].ToString(); //authcodeId用于记录服务授权码(完成回调)

                            // Convert.ToDateTime parses with the current culture. A value it
                            // cannot parse throws FormatException, which the catch block handles.
                            DateTime tbefore = Convert.ToDateTime(json["object"]["cert"]["certNotBefore"].ToString());
                            DateTime tafter = Convert.ToDateTime(json["object"]["cert"]["certNotAfter"].ToString());

                            // The signing certificate is installed before the encryption
                            // certificate. If the encryption install fails, the method returns and
                            // the signing certificate that was already installed stays in place.
                            if (TopCertManager.InstallSignCert(dataFile))
                            {
                                if (TopCertManager.InstallEncCert(encSignBuf, encKmcBuf, encRep1))
                                {
                                }
                                else
                                {
                                    MessageBoxView.Show("提示", "安装加密证书失败。", null, false, "取消", "确定");
                                    this.txt_PostPoneCode.Focus();
                                    return;
                                }
                            }
                            else
                            {
                                MessageBoxView.Show("提示", "安装签名证书失败。", null, false, "取消", "确定");
                                this.txt_PostPoneCode.Focus();
                                return;
                            }

                            // The query string is appended to the base URL, which ends in "?". For
                            // example, installId "7" and certSn "AB12" give
                            // "...postSuccess?installId=7&certSn=AB12".
                            url2 = url2 + "installId=" + installId + "&certSn=" + certSn;
                            htmlRet = HttpHelper.GetDataGetHtml(url2);
                            if (htmlRet.Contains("Network error"))
                            {
                                MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                                this.txt_PostPoneCode.Focus();
                                return;
                            }
                            json = JObject.Parse(htmlRet);
                            if (json["code"].ToString() != "200")
                            {
                                MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + json["msg"].ToString() + ")", null, false, "取消", "确定");
                                this.txt_PostPoneCode.Focus();
                                return;
                            }

                            // {0:D} formats both dates with the current culture's long date
                            // pattern.
                            MessageBoxView.Show("提示", "证书延期安装成功! 有效期: " + string.Format("{0:D}", tbefore) + "~" + string.Format("{0:D}", tafter), null, false, "取消", "确定");

                            //判断是否 需进行license授权
                            jsonData = "{\"certSn\":\"" + certSn + "\"}";
                            // The seal-state reply gives signType. Only "2" triggers the key
                            // license update below.
                            htmlRet = HttpHelper.PostDataGetHtml(url4, jsonData, true);
                            if (htmlRet.Contains("Network error"))
                            {
                                MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                                this.txt_PostPoneCode.Focus();
                                return;
                            }
                            else
                            {
                                json = JObject.Parse(htmlRet);
                                if (json["code"].ToString() == "200")
                                {
                                    signType = json["signType"].ToString();
                                    LogHelper.WriteLog(MethodInfo.GetCurrentMethod().Name + ",signType = " + signType);
                                }
                                else
                                {
                                    MessageBoxView.Show("提示", json["msg"].ToString(), null, false, "取消", "确定");
                                    this.txt_PostPoneCode.Focus();
                                    return;
                                }

                                if (signType.Equals("2"))
                                {
                                    // KeyLicUpdate returns 0 on success. Any other code is turned
                                    // into a message by FormMsgErrorCode and stops the flow before
                                    // the code is confirmed.
                                    UInt32 iRet = LicRegClient.KeyLicUpdate();
                                    if (0 != iRet)
                                    {
                                        MessageBoxView.Show("提示", LicRegClient.FormMsgErrorCode(iRet), null, false, "取消", "确定");
                                        this.txt_PostPoneCode.Focus();
                                        return;
                                    }
                                    bLicUpdate = true;
                                }

                                // The authorization code is confirmed only after install and any
                                // license update have succeeded, so a failure earlier leaves the
                                // code unconfirmed on the server.
                                url3 = url3 + "authCodeId=" + authcodeId;
                                htmlRet = HttpHelper.GetDataGetHtml(url3);
                                if (htmlRet.Contains("Network error"))
                                {
                                    MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                                    this.txt_PostPoneCode.Focus();
                                    return;
                                }
                                json = JObject.Parse(htmlRet);
                                if (json["code"].ToString() != "200")
                                {
                                    MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + json["msg"].ToString() + ")", null, false, "取消", "确定");
                                    this.txt_PostPoneCode.Focus();
                                    return;
                                }

                                // When a license update ran, the user sees a second success dialog
                                // after the install message.
                                if (bLicUpdate)
                                {
                                    MessageBoxView.Show("提示", "证书签章延期成功! 有效期: " + string.Format("{0:D}", tbefore) + "~" + string.Format("{0:D}", tafter), null, false, "取消", "确定");
                                }

                                //证书延期成功,重置所有证书
                                APPCenterModel cf = this.DataContext as APPCenterModel;
                                if (cf != null)
                                {
                                    // ResetTab is called only after everything has succeeded and
                                    // only when the DataContext is an APPCenterModel.
                                    cf.ResetTab();
                                }
                            }
                        }
                        else
                        {
                            // A non-200 renewal reply shows msg but, unlike the other failures,
                            // does not refocus the code box.
                            MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + json["msg"].ToString() + ")", null, false, "取消", "确定");
                        }
                    }
                }
                else if (codeState.Equals("2"))
                {
                    // State "2" sends the same certSn/authCode body to selectCertAndCode. Its
                    // reply holds authcodeId and the validity dates at the top level rather than
                    // under "object".
                    jsonData = "{\"certSn\":\"" + certSn + "\",\"authCode\":\"" + authCode + "\"}";
                    htmlRet = HttpHelper.PostDataGetHtml(url6, jsonData, true);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                    else
                    {
                        json = JObject.Parse(htmlRet);
                        if (json["code"].ToString() != "200")
                        {
                            MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + json["msg"].ToString() + ")", null, false, "取消", "确定");
                            this.txt_PostPoneCode.Focus();
                            return;
                        }
                    }

                    string authcodeId = json["authcodeId"].ToString(); //authcodeId用于记录服务授权码(完成回调)
                    DateTime tbefore = Convert.ToDateTime(json["certNotBefore"].ToString());
                    DateTime tafter = Convert.ToDateTime(json["certNotAfter"].ToString());

                    // On this path the license update always runs, and nothing is installed or
                    // reported through postSuccess.
                    UInt32 iRet = LicRegClient.KeyLicUpdate();
                    if (0 != iRet)
                    {
                        MessageBoxView.Show("提示", LicRegClient.FormMsgErrorCode(iRet), null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }

                    //证书签章及license离线更新成功
                    url3 = url3 + "authCodeId=" + authcodeId;
                    // Confirms the code in the same way as state "1", through url3 with authCodeId
                    // appended.
                    htmlRet = HttpHelper.GetDataGetHtml(url3);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                    json = JObject.Parse(htmlRet);
                    if (json["code"].ToString() != "200")
                    {
                        MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + json["msg"].ToString() + ")", null, false, "取消", "确定");
                        this.txt_PostPoneCode.Focus();
                        return;
                    }
                    MessageBoxView.Show("提示", "证书签章延期成功! 有效期: " + string.Format("{0:D}", tbefore) + "~" + string.Format("{0:D}", tafter), null, false, "取消", "确定");

                    //证书签章延期成功,重置所有证书
                    APPCenterModel cf = this.DataContext as APPCenterModel;
                    if (cf != null)
                    {
                        cf.ResetTab();
                    }

                }
                else
                {
                    // Reached for any codeState other than "1" or "2", including an empty or
                    // missing value.
                    MessageBoxView.Show("提示", "该授权码已使用！", null, false, "取消", "确定");
                }
            }
            catch (Exception ex)
            {
                // htmlRet holds the reply from the last request made, or stays empty if the
                // failure came before any request. That shows in the log how far the flow got.
                LogHelper.WriteLog(MethodInfo.GetCurrentMethod().Name + ",htmlRet = " + htmlRet, ex);

                MessageBoxView.Show("提示", "系统异常，请联系人工客服。", null, false, "取消", "确定");
                return;
            }

        }


        /// <summary>
        /// Resets through the APPCenterModel.GetInstance() singleton instead of the DataContext, so
        /// it works even when the DataContext is not set.
        /// </summary>
        private void btnCertChange_Click_1(object sender, RoutedEventArgs e)
        {
            APPCenterModel.GetInstance().ResetTab();
        }
    }
}
