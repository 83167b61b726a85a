/*
 * Renews a key device's certificate from a WPF page. It reads the current certificate's serial,
 * validity and organisation from the key reader, exchanges JSON with a remote service over HTTP,
 * installs the returned signing and encryption certificates, then updates the key license and
 * reports the seal renewal. ActPostState, read when the button is clicked, picks where the flow
 * starts. Most paths that get past certificate installation finish by calling ResetTab on the
 * APPCenterModel data context.
 */
using ClientTool.Helper;
using ClientTool.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlActPost.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlActPost : UserControl
    {
        /// <summary>
        /// Server reply JSON, parsed only when ActPostState is 1. Its object must hold the
        /// certificate buffers, installId and cert.certNotBefore/certNotAfter. A missing key makes
        /// ToString run on null, and the exception lands in the catch handler.
        /// </summary>
        public string HtmlRet { get; set; }
        /// <summary>
        /// Sent as certId in the renewal request and as postCertId to the seal-success endpoint. It
        /// is replaced by the queryCert reply's object when that reply's code is 111 or 112.
        /// </summary>
        public string CertId { get; set; }
        /// <summary>
        /// Selects the branch in btnActPone_Click. 0 runs the full renewal starting with a CSR. 1
        /// installs from HtmlRet. Any other value runs only the license and seal step.
        /// </summary>
        public int ActPostState { get; set; }
        /// <summary>
        /// Shown in the certMsg text block when the control loads, so it must be set before then.
        /// </summary>
        public string CertMsg { get; set; }

        public UserControlActPost()
        {
            InitializeComponent();
        }

        //加载介质
        private void LoadStoreName()
        {
            // Clearing first means a refresh never leaves stale entries. When no device is
            // detected, the combo box stays empty.
            cm_storeName.Items.Clear();
            if (!KeyManager.Instance.IsDeviceState())
            {
                return;
            }
            // Only one entry is ever listed, the certificate CN from the key reader, and it is
            // preselected.
            cm_storeName.Items.Add(KeyManager.Instance.KeyReader.GetCN(true));
            cm_storeName.SelectedIndex = 0;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the data context's command. Nothing happens if DataContext
            // is not an APPCenterModel or the command cannot execute.
            APPCenterModel center = (DataContext as APPCenterModel);
            if (center != null && center.JumpControlNavigCommand.CanExecute(null))
            {
                center.JumpControlNavigCommand.Execute(null);
            }
        }

        private void btnRefreshCert_Click(object sender, RoutedEventArgs e)
        {
            LoadStoreName();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadStoreName();
            // The dialog asks the user to install the latest driver. When it returns true, the
            // same navigation command as btnDownload_Click runs before the message text is filled
            // in.
            var ck = MessageBoxView.Show("提示", "您好，为确保证书签发操作顺利，请先安装最新驱动程序，谢谢!", null, true, "已安装", "去下载");
            if (ck.Value)
            {
                APPCenterModel center = (DataContext as APPCenterModel);
                if (center != null && center.JumpControlNavigCommand.CanExecute(null))
                {
                    center.JumpControlNavigCommand.Execute(null);
                }
            }
            certMsg.Text = CertMsg;
        }

        private void cm_storeName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnCertChange_Click_1(object sender, RoutedEventArgs e)
        {
            // Resets through the shared APPCenterModel instance rather than through DataContext.
            APPCenterModel.GetInstance().ResetTab();
        }

        private void btnActPone_Click(object sender, RoutedEventArgs e)
        {
            string gcsrRet = string.Empty;
            string oldPKInfo = string.Empty;
            string requestInfo = string.Empty;
            string htmlRet = string.Empty;
            JObject parseRet = null;
            //获取证书信息
            string caserialnumber = KeyManager.Instance.KeyReader.GetCASerialNumber(true);
            string certBefore = KeyManager.Instance.KeyReader.GetStartTime(true);
            var certAfter = KeyManager.Instance.KeyReader.GetEndTime(true);
            string certProjectName = KeyManager.Instance.KeyReader.GetO(true);

            // The key reader's start and end times are parsed with current-culture rules and
            // rewritten in the yyyy-MM-dd HH:mm:ss pattern. This normalised text goes into both
            // JSON requests and into the last branch's success message.
            DateTime beforeDt = Convert.ToDateTime(certBefore);
            DateTime afterDt = Convert.ToDateTime(certAfter);

            certBefore = beforeDt.ToString("yyyy-MM-dd HH:mm:ss");
            certAfter = afterDt.ToString("yyyy-MM-dd HH:mm:ss");

            string urlHeader = "http://172.18.20.2:8090/UnifyOnline/business/cs/queryCert?";
            string urlActPost = "http://172.18.20.2:8090/UnifyOnline/business/cs/actPost?";
            string urlPostSuccess = "http://172.18.20.2:8090/UnifyOnline/business/cs/postSuccess?";
            string urlActSealSuccess = "http://172.18.20.2:8090/UnifyOnline/business/cs/actSealSuccess?";
            // CommonData.testModel chooses between two endpoint sets. Each base URL ends in '?',
            // so query parameters are appended directly.
            if (CommonData.testModel)
            {
                urlHeader = "http://172.18.20.2:8090/UnifyOnline/business/cs/queryCert?";
                urlActPost = "http://172.18.20.2:8090/UnifyOnline/business/cs/actPost?";
                urlPostSuccess = "http://172.18.20.2:8090/UnifyOnline/business/cs/postSuccess?";
                urlActSealSuccess = "http://172.18.20.2:8090/UnifyOnline/business/cs/actSealSuccess?";
            }
            else
            {
                urlHeader = "https://unify.service.example:10070/UnifyOnline/business/cs/queryCert?";
                urlActPost = "https://unify.service.example:10070/UnifyOnline/business/cs/actPost?";
                urlPostSuccess = "https://unify.service.example:10070/UnifyOnline/business/cs/postSuccess?";
                urlActSealSuccess = "https://unify.service.example:10070/UnifyOnline/business/cs/actSealSuccess?";
            }

            try
            {
                if (ActPostState == 0)
                {
                    //请求延期
                    //生成CSR
                    gcsrRet = TopCertManager.GenCsrByCert(true);
                    // GenCsrByCert produces a signing request from the current certificate. An
                    // empty result aborts with a failure prompt before any network call.
                    if (string.IsNullOrEmpty(gcsrRet))
                    {
                        MessageBoxView.Show("提示", "申请证书失败。", null, false, "取消", "确定");
                        return;
                    }

                    //获取证书Base64
                    oldPKInfo = TopCertManager.toBase64(true);
                    if (string.IsNullOrEmpty(oldPKInfo))
                    {
                        MessageBoxView.Show("提示", "获取证书Base64失败。", null, false, "取消", "确定");
                        return;
                    }

                    //发送延期请求
                    requestInfo = "{\"certId\":\"" + CertId + "\",\"csr\":\"" + gcsrRet +
                    "\",\"oldPKInfo\":\"" + oldPKInfo +
                    "\",\"certBefore\":\"" + certBefore +
                    "\",\"certAfter\":\"" + certAfter + "\"}";

                    //延期项目信息
                    htmlRet = HttpHelper.PostDataGetHtml(urlActPost, requestInfo, true);
                    // The body is built by concatenation from certId, csr, oldPKInfo and the
                    // normalised dates. HttpHelper reports transport failure as text containing
                    // "Network error" rather than throwing, so that text is shown as-is and the
                    // flow stops.
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        return;
                    }

                    parseRet = JObject.Parse(htmlRet);

                    // Only code 200 continues; other codes show the server's msg in the else
                    // branch. The reply's object carries the signing buffer, the encryption parts,
                    // an installId and the new validity dates.
                    if (parseRet["code"].ToString() == "200")
                    {
                        string certSignbufp7 = parseRet["object"]["certSignbufp7"].ToString();
                        string certSignbuf = parseRet["object"]["certSignbuf"].ToString();
                        string certKmcbuf = parseRet["object"]["certKmcbuf"].ToString();
                        string certKmcrep1 = parseRet["object"]["certKmcrep1"].ToString();
                        string installId = parseRet["object"]["installId"].ToString();
                        DateTime beforeTime = Convert.ToDateTime(parseRet["object"]["cert"]["certNotBefore"].ToString());
                        DateTime afterTime = Convert.ToDateTime(parseRet["object"]["cert"]["certNotAfter"].ToString());

                        // The signing certificate is installed before the encryption certificate.
                        // A failure in either stops the flow before postSuccess is called, so
                        // installId is not reported.
                        if (!TopCertManager.InstallSignCert(certSignbufp7))
                        {
                            MessageBoxView.Show("提示", "安装签名证书失败。", null, false, "取消", "确定");
                            return;
                        }
                        if (!TopCertManager.InstallEncCert(certSignbuf, certKmcbuf, certKmcrep1))
                        {
                            MessageBoxView.Show("提示", "安装加密证书失败。", null, false, "取消", "确定");
                            return;
                        }

                        //得到延期的证书
                        urlPostSuccess = urlPostSuccess + "installId=" + installId + "&certSn=" + caserialnumber;
                        // installId and the old certificate's serial are appended as query
                        // parameters to report the installation. A non-200 reply stops the flow
                        // before the license step.
                        htmlRet = HttpHelper.GetDataGetHtml(urlPostSuccess);
                        if (htmlRet.Contains("Network error"))
                        {
                            MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                            return;
                        }

                        parseRet = JObject.Parse(htmlRet);
                        if (parseRet["code"].ToString() != "200")
                        {
                            MessageBoxView.Show("提示", "系统异常，请联系人工客服。" + "(" + parseRet["msg"].ToString() + ")", null, false, "取消", "确定");
                            return;
                        }
                        // The dates shown come from the server reply, formatted with the long date
                        // pattern {0:D}.
                        MessageBoxView.Show("提示", "证书延期安装成功! 有效期: " + string.Format("{0:D}", beforeTime) + "~" + string.Format("{0:D}", afterTime), null, false, "取消", "确定");

                        // This queryCert request sends the serial, organisation and validity read
                        // before renewal.
                        requestInfo = "{\"certSn\":\"" + caserialnumber +
                        "\",\"certProjectName\":\"" + certProjectName +
                        "\",\"certNotBefore\":\"" + certBefore +
                        "\",\"certNotAfter\":\"" + certAfter + "\"}";

                        htmlRet = HttpHelper.PostDataGetHtml(urlHeader, requestInfo, true);
                        if (htmlRet.Contains("Network error"))
                        {
                            MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                            var apc = (DataContext as APPCenterModel);
                            if (apc != null)
                            {
                                apc.ResetTab();
                            }
                            return;
                        }

                        parseRet = JObject.Parse(htmlRet);
                        // Codes 111 and 112 carry an id in object that becomes CertId for the seal
                        // step. Other codes reset the tab, but execution still reaches
                        // KeyLicUpdate with the existing CertId.
                        if (parseRet["code"].ToString() == "111" || parseRet["code"].ToString() == "112")
                        {
                            CertId = parseRet["object"].ToString();
                        }
                        else
                        {
                            var apm = (DataContext as APPCenterModel);
                            if (apm != null)
                            {
                                apm.ResetTab();
                            }
                        }
                        string msg = string.Empty;
                        // On failure, KeyLicUpdate passes its text back through msg for display.
                        // Either way, the tab is reset afterwards.
                        if (!KeyLicUpdate(urlActSealSuccess, CertId, ref msg))
                        {
                            MessageBoxView.Show("提示", msg, null, false, "取消", "确定");
                        }
                        else
                        {
                            MessageBoxView.Show("提示", "证书签章延期成功! 有效期: " + string.Format("{0:D}", beforeTime) + "~" + string.Format("{0:D}", afterTime), null, false, "取消", "确定");
                        }
                        //重置状态
                        var apm1 = (DataContext as APPCenterModel);
                        if (apm1 != null)
                        {
                            apm1.ResetTab();
                        }
                    }
                    else
                    {
                        //新增异常提示
                        MessageBoxView.Show("提示", "系统异常，请联系人工客服。" + "(" + parseRet["msg"].ToString() + ")", null, false, "取消", "确定");
                    }
                }
                else if (1 == ActPostState)
                {
                    // Skips CSR generation and the actPost call because the install data comes
                    // from HtmlRet. From here on, the steps match branch 0 one for one.
                    parseRet = JObject.Parse(HtmlRet);
                    string certSignbufp7 = parseRet["object"]["certSignbufp7"].ToString();
                    string certSignbuf = parseRet["object"]["certSignbuf"].ToString();
                    string certKmcbuf = parseRet["object"]["certKmcbuf"].ToString();
                    string certKmcrep1 = parseRet["object"]["certKmcrep1"].ToString();
                    string installId = parseRet["object"]["installId"].ToString();
                    DateTime beforeTime = Convert.ToDateTime(parseRet["object"]["cert"]["certNotBefore"].ToString());
                    DateTime afterTime = Convert.ToDateTime(parseRet["object"]["cert"]["certNotAfter"].ToString());

                    if (!TopCertManager.InstallSignCert(certSignbufp7))
                    {
                        MessageBoxView.Show("提示", "安装签名证书失败。", null, false, "取消", "确定");
                        return;
                    }
                    if (!TopCertManager.InstallEncCert(certSignbuf, certKmcbuf, certKmcrep1))
                    {
                        MessageBoxView.Show("提示", "安装加密证书失败。", null, false, "取消", "确定");
                        return;
                    }

                    //得到延期的证书
                    urlPostSuccess = urlPostSuccess + "installId=" + installId + "&certSn=" + caserialnumber;
                    htmlRet = HttpHelper.GetDataGetHtml(urlPostSuccess);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        return;
                    }

                    parseRet = JObject.Parse(htmlRet);
                    if (parseRet["code"].ToString() != "200")
                    {
                        MessageBoxView.Show("提示", "系统异常，请联系人工客服。" + "(" + parseRet["msg"].ToString() + ")", null, false, "取消", "确定");
                        return;
                    }
                    MessageBoxView.Show("提示", "证书延期安装成功! 有效期: " + string.Format("{0:D}", beforeTime) + "~" + string.Format("{0:D}", afterTime), null, false, "取消", "确定");

                    requestInfo = "{\"certSn\":\"" + caserialnumber +
                                "\",\"certProjectName\":\"" + certProjectName +
                                "\",\"certNotBefore\":\"" + certBefore +
                                "\",\"certNotAfter\":\"" + certAfter + "\"}";

                    htmlRet = HttpHelper.PostDataGetHtml(urlHeader, requestInfo, true);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                        var apc = (DataContext as APPCenterModel);
                        if (apc != null)
                        {
                            apc.ResetTab();
                        }
                        return;
                    }

                    parseRet = JObject.Parse(htmlRet);
                    if (parseRet["code"].ToString() == "111" || parseRet["code"].ToString() == "112")
                    {
                        CertId = parseRet["object"].ToString();
                    }
                    else
                    {
                        var apm = (DataContext as APPCenterModel);
                        if (apm != null)
                        {
                            apm.ResetTab();
                        }
                    }
                    string msg = string.Empty;
                    if (!KeyLicUpdate(urlActSealSuccess, CertId, ref msg))
                    {
                        MessageBoxView.Show("提示", msg, null, false, "取消", "确定");
                    }
                    else
                    {
                        MessageBoxView.Show("提示", "证书签章延期成功! 有效期: " + string.Format("{0:D}", beforeTime) + "~" + string.Format("{0:D}", afterTime), null, false, "取消", "确定");
                    }
                    //重置状态
                    var apm1 = (DataContext as APPCenterModel);
                    if (apm1 != null)
                    {
                        apm1.ResetTab();
                    }

                }
                else
                {
                    string msg = string.Empty;
                    // Only the license and seal confirmation run. The success message shows the
                    // current certificate's own validity, parsed back from the normalised strings.
                    DateTime beforeTime = Convert.ToDateTime(certBefore);
                    DateTime afterTime = Convert.ToDateTime(certAfter);
                    if (!KeyLicUpdate(urlActSealSuccess, CertId, ref msg))
                    {
                        MessageBoxView.Show("提示", msg, null, false, "取消", "确定");
                    }
                    else
                    {
                        MessageBoxView.Show("提示", "证书签章延期成功! 有效期: " + string.Format("{0:D}", beforeTime) + "~" + string.Format("{0:D}", afterTime), null, false, "取消", "确定");
                    }
                    //重置状态
                    var apm2 = (DataContext as APPCenterModel);
                    if (apm2 != null)
                    {
                        apm2.ResetTab();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from JSON parsing, missing keys or the helpers end here. The last
                // htmlRet is logged with the method name, and the user sees a generic error.
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + ",htmlRet = " + htmlRet, ex);
                MessageBoxView.Show("提示", "系统异常，请联系人工客服。", null, false, "取消", "确定");
            }
        }

        /// <summary>
        /// Updates the key license locally, then reports the seal renewal with authcodeId as
        /// postCertId. Returns true only when both steps succeed. Otherwise msg holds the license
        /// error text, the network error text or the server's msg. Non-JSON replies throw to the
        /// caller.
        /// </summary>
        public bool KeyLicUpdate(string urlActSealSuccess, string authcodeId, ref string msg)
        {
            string htmlRet = string.Empty;
            JObject parseRet = null;
            // Zero means success. Any other code is turned into readable text by FormMsgErrorCode.
            uint iRet = LicRegClient.KeyLicUpdate();
            if (iRet != 0)
            {
                msg = LicRegClient.FormMsgErrorCode(iRet);
                return false;
            }
            urlActSealSuccess = urlActSealSuccess + "postCertId=" + authcodeId;
            htmlRet = HttpHelper.GetDataGetHtml(urlActSealSuccess);
            if (htmlRet.Contains("Network error"))
            {
                msg = htmlRet;
                return false;
            }

            parseRet = JObject.Parse(htmlRet);
            if (parseRet["code"].ToString() != "200")
            {
                msg = "系统异常，请联系人工客服。" + "(" + parseRet["msg"].ToString() + ")";
                return false;
            }
            return true;
        }
    }
}
