/*
 * Switches the content shown in several bound page slots among a fixed set of page controls that
 * are created once and reused, and runs the certificate workflows that talk to a plugged-in key
 * and to HTTP services. The certificate list raises a selection event, and commands bound in the
 * views call the handlers here; every handler ends by assigning CertificatePage, whose setter
 * raises a property change so the view swaps pages. Workflows read key data through KeyManager,
 * generate and install certificates through TopCertManager, and pick test or production endpoints
 * from CommonData.testModel. Two small view models at the end expose an inspection process and an
 * observable check-item list with a popup flag.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using ClientTool.Commands;
using ClientTool.Helper;
using ClientTool.Views;
using ClientTool.Views.TabControl.AppCenterTab.CertificatePage;
using ClientTool.Views.TabControl.AppCenterTab.MovePage;
using ClientTool.Views.TabControl.AppCenterTab.NavigPage;
using ClientTool.Views.TabControl.AppCenterTab.SelfPage;
using ClientTool.Views.TabControl.AppCenterTab.SignPage;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;

namespace ClientTool.ViewModels
{
    /// <summary>
    /// APP中心 Tab-->证书管理
    /// </summary>
    public class APPCenterModel : ViewModelBase
    {
        /// <summary>
        /// Page controls built once in the constructor and reused for the object's lifetime, so any
        /// state a page keeps survives between visits until ResetTab clears the cached ones.
        /// </summary>
        UserControlCertificateList userControlCertificateList;
        UserControlReadMe userControlReadMe;
        UserControlPostPone userControlPostPone;
        UserControlActPost userControlActPost;
        UserControlCertPost userControlCertPost;
        UserControlCertUnlock userControlCertUnlock;
        UserControlCertChange userControlCertChange;
        UserControlNoPostPone userControlNoPostPone;
        UserControlNoUnlock userControlNoUnlock;
        UserControlNoChangeCode userControlNoChangeCode;

        UserControlSignList userControlSignList;
        UserControlMoveList userControlMoveList;
        UserControlNavigList userControlNavigList;
        UserControlSelfService userControlSelfService;
        /// <summary>
        /// Shared instance returned by GetInstance; the constructor is public, so instances built
        /// directly are separate from this one.
        /// </summary>
        private static APPCenterModel instance;
        private UserControl _certificatePage;
        private UserControl _signPage;
        private UserControl _movePage;
        private UserControl _navigPage;
        private UserControl _selfPage;
        [DllImport("Kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("Kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        #region 命令
        /// <summary>
        /// 下一步命令
        /// </summary>
        public MainCommand NextStepCommand { get; set; }

        /// <summary>
        /// 不满足条件 继续延期 命令
        /// </summary>
        public MainCommand NoPostPoneCommand { get; set; }

        /// <summary>
        /// 不满足条件 继续解锁 命令
        /// </summary>
        public MainCommand NoUnlockCommand { get; set; }

        /// <summary>
        /// 不满足条件 继续变更 命令
        /// </summary>
        public MainCommand NoChangeCodeCommand { get; set; }

        /// <summary>
        /// 证书延期 命令
        /// </summary>
        public MainCommand CertPostCommand { get; set; }

        /// <summary>
        /// 证书解锁 命令
        /// </summary>
        public MainCommand CertUnlockCommand { get; set; }

        /// <summary>
        /// 跳转智慧终端 命令
        /// </summary>
        public MainCommand JumpControlNavigCommand { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Returns the shared instance, creating it on the first call when it is still null; later
        /// calls return the same object.
        /// </summary>
        public static APPCenterModel GetInstance()
        {
            if (instance == null)
            {
                if (instance == null)
                {
                    instance = new APPCenterModel();
                }
            }
            return instance;
        }

        /// <summary>
        /// Order matters here: every page control must exist before InitCommand and ResetTab run,
        /// because ResetTab calls ClearCache on two of them and assigns five of them to the page
        /// properties.
        /// </summary>
        public APPCenterModel()
        {
            userControlCertificateList = new UserControlCertificateList();
            // Wires list selections to UserControlCertificate_CertificateSelChanged, which is the
            // only entry into the delay, issue, unlock and change flows of the certificate page.
            userControlCertificateList.CertificateSelChanged += new CertificateSelEventHandler(UserControlCertificate_CertificateSelChanged);
            userControlReadMe = new UserControlReadMe();
            userControlPostPone = new UserControlPostPone();
            userControlActPost = new UserControlActPost();
            userControlCertPost = new UserControlCertPost();
            userControlCertUnlock = new UserControlCertUnlock();
            userControlCertChange = new UserControlCertChange();
            userControlNoPostPone = new UserControlNoPostPone();
            userControlNoUnlock = new UserControlNoUnlock();
            userControlNoChangeCode = new UserControlNoChangeCode();
            userControlSignList = new UserControlSignList();
            userControlMoveList = new UserControlMoveList();
            userControlNavigList = new UserControlNavigList();
            userControlSelfService = new UserControlSelfService();
            InitCommand();
            ResetTab();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Binds each command to its handler; the views reach these handlers only through the
        /// commands, so a command used before this runs would be null.
        /// </summary>
        private void InitCommand()
        {
            NextStepCommand = new MainCommand(OnNextStep_Click);
            NoPostPoneCommand = new MainCommand(OnNoPostPone_Click);
            NoUnlockCommand = new MainCommand(OnNoUnlock_Click);
            NoChangeCodeCommand = new MainCommand(OnNoChangeCode_Click);
            CertPostCommand = new MainCommand(OnCertPost_Click);
            CertUnlockCommand = new MainCommand(OnCertUnlock_Click);
            JumpControlNavigCommand = new MainCommand(OnJumpControlNavig_Click);
        }

        private void OnNoChangeCode_Click(object obj)
        {
            CertificatePage = userControlNoChangeCode;
        }

        private void OnNoUnlock_Click(object obj)
        {
            CertificatePage = userControlNoUnlock;
        }

        /// <summary>
        /// Returns every tab to its starting page; the read-me and certificate-list caches are
        /// cleared first so the list shown again starts empty. Also called after a successful
        /// certificate issue.
        /// </summary>
        public void ResetTab()
        {
            userControlReadMe.ClearCache();
            userControlCertificateList.ClearCache();
            CertificatePage = userControlCertificateList;
            SignPage = userControlSignList;
            MovePage = userControlMoveList;
            NavigPage = userControlNavigList;
            SelfPage = userControlSelfService;
        }

        /// <summary>
        /// 证书列表 选择变化时 
        /// </summary>
        public void UserControlCertificate_CertificateSelChanged(string itemName)
        {
            // Chooses the next certificate page by comparing the selected item's text exactly
            // against five fixed labels; any other text falls through to
            // CommonHelper.ShowNonFunction. Exceptions are logged under this method's name, and
            // the page stays as it was.
            try
            {
                if (itemName == "证书延期")
                {
                    // Only the delay entry checks for an inserted key here; the issue flow checks
                    // later, inside OnCertPost_Click.
                    if (!KeyManager.Instance.IsDeviceState())
                    {
                        MessageBoxView.Show("提示", "请插入key。");
                        return;
                    }

                    CertificatePage = userControlReadMe;
                }
                else if (itemName == "跳转证书延期")
                {
                    CertificatePage = userControlPostPone;
                }
                else if (itemName == "两码发证")
                {
                    // The driver prompt comes first: when the dialog returns true, control moves
                    // to the navigation tab and the auth-code dialog is never shown.
                    if (MessageBoxView.Show("提示", "您好，为确保证书签发操作顺利，请先安装最新驱动程序，谢谢!", null, true, "已安装", "去下载").Value)
                    {
                        OnJumpControlNavig_Click(null);
                        return;
                    }

                    WindowOperatingHint windowOperatingHint = new WindowOperatingHint();
                    // The auth code is read even when the dialog is cancelled, but it is passed to
                    // the issue page and that page is shown only when ShowDialog returned true.
                    bool isOk = windowOperatingHint.ShowDialog().Value;
                    string strAuthCode = windowOperatingHint.GetAuthCode();
                    if (isOk)
                    {
                        userControlCertPost.InitData(strAuthCode);
                        CertificatePage = userControlCertPost;
                    }
                }
                else if (itemName == "证书解锁")
                {
                    CertificatePage = userControlCertUnlock;
                }
                else if (itemName == "证书变更")
                {
                    CertificatePage = userControlCertChange;
                }
                else
                {
                    CommonHelper.ShowNonFunction();
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return;

            }
        }

        #endregion

        /// <summary>
        /// 证书延期 --> 读取 查询信息 调用接口
        /// </summary>
        /// <param name="param"></param>
        private void OnNextStep_Click(object param)
        {
            // Queries the delay status of the certificate on the key and routes to one of the
            // status pages by the response code; every failure path, including a thrown exception,
            // lands on userControlPostPone.
            try
            {
                string postData = string.Empty;
                string htmlRet = string.Empty;
                JObject jObject = null;

                // These four key reads happen before the checkbox test, so a missing key or read
                // error is thrown into the catch and leads to the postpone page.
                string certSn = KeyManager.Instance.KeyReader.GetCASerialNumber();
                string certProjectName = KeyManager.Instance.KeyReader.GetO();
                string certNotBefore = KeyManager.Instance.KeyReader.GetStartTime();
                string certNotAfter = KeyManager.Instance.KeyReader.GetEndTime();

                string url_queryCert = "http://203.0.113.10:8090/UnifyOnline/business/cs/queryCert?";
                // param must be the agreement CheckBox; any other type makes the cast throw into
                // the catch. IsChecked is a nullable bool, so only an explicit false stops here
                // and an indeterminate (null) state passes.
                CheckBox cheC = (CheckBox)param;
                if (false == cheC.IsChecked)
                {
                    MessageBoxView.Show("提示", "必须同意勾选后才能走下一步。");
                    return;
                }
                if (CommonData.testModel)
                {
                    url_queryCert = "http://203.0.113.10:8090/UnifyOnline/business/cs/queryCert?";
                }
                else
                {
                    url_queryCert = "https://unify.example:10070/UnifyOnline/business/cs/queryCert?";
                }

                // Both validity times are parsed with the current culture and rewritten in a fixed
                // zero-padded 24-hour pattern, so a time like 9:05 becomes 09:05:00 whatever
                // format the key returned.
                DateTime dts = Convert.ToDateTime(certNotBefore);
                DateTime dte = Convert.ToDateTime(certNotAfter);
                certNotBefore = dts.ToString("yyyy-MM-dd HH:mm:ss");
                certNotAfter = dte.ToString("yyyy-MM-dd HH:mm:ss");
                // The JSON body is built by plain concatenation with four string fields: certSn,
                // certProjectName, certNotBefore and certNotAfter.
                postData = "{\"certSn\":\"" + certSn + "\",\"certProjectName\":\"" + certProjectName + "\",\"certNotBefore\":\"" + certNotBefore + "\",\"certNotAfter\":\"" + certNotAfter + "\"}";

                htmlRet = HttpHelper.PostDataGetHtml(url_queryCert, postData, true);

                // A transport failure is detected by this marker text in the returned string
                // rather than by an exception, and it routes to the postpone page before anything
                // is parsed.
                if (htmlRet.Contains("Network error"))
                {
                    CertificatePage = userControlPostPone;
                    LogHelper.WriteLog("queryCert-->htmlRet: " + htmlRet);
                    return;
                }

                LogHelper.WriteLog("urlQueryCert: " + url_queryCert);
                LogHelper.WriteLog("certSn: " + certSn);
                LogHelper.WriteLog("certProjectName: " + certProjectName);
                LogHelper.WriteLog("certNotBefore: " + certNotBefore);
                LogHelper.WriteLog("certNotAfter: " + certNotAfter);
                LogHelper.WriteLog("queryCert-->htmlRet: " + htmlRet);
                jObject = JObject.Parse(htmlRet);
                // Codes 116 and 118 give state 0 with the server's object and msg; 111 and 112
                // give state 2 with a fixed message; 115 gives state 1 and also hands over the raw
                // response; any other code shows the postpone page. A missing "code" field throws
                // into the catch.
                if (jObject["code"].ToString() == "116" || jObject["code"].ToString() == "118")
                {
                    userControlActPost.ActPostState = 0;
                    userControlActPost.CertId = jObject["object"].ToString();
                    userControlActPost.CertMsg = jObject["msg"].ToString();
                    CertificatePage = userControlActPost;
                }
                else if (jObject["code"].ToString() == "111" || jObject["code"].ToString() == "112")
                {
                    userControlActPost.CertId = jObject["object"].ToString();
                    userControlActPost.CertMsg = "签章待延期";
                    userControlActPost.ActPostState = 2;
                    CertificatePage = userControlActPost;
                }
                else if (jObject["code"].ToString() == "115")
                {
                    userControlActPost.ActPostState = 1;
                    userControlActPost.CertMsg = jObject["msg"].ToString();
                    userControlActPost.HtmlRet = htmlRet;
                    CertificatePage = userControlActPost;
                }
                else
                {
                    CertificatePage = userControlPostPone;
                }

            }
            catch (Exception ex)
            {
                CertificatePage = userControlPostPone;
                LogHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return;

            }
        }

        /// <summary>
        /// 证书解锁  调用接口
        /// </summary>
        /// <param name="param"></param>
        private void OnCertUnlock_Click(object param)
        {
            // Unlock performs no request; it always shows the same support message.
            MessageBoxView.Show("提示", "系统异常，请联系人工客服。");
        }

        /// <summary>
        /// 两码发证  调用接口
        /// </summary>
        /// <param name="param">操作码</param>
        private void OnCertPost_Click(object param)
        {
            // param must be the auth-code TextBox. These reads, the serial number call and the
            // connect-name call all run before the try block, so failures here are not caught by
            // this method.
            TextBox textBox = param as TextBox;
            string authCode = textBox.Text.Trim();
            string certBufReq = string.Empty;
            string postData = string.Empty;
            string htmlRet = string.Empty;
            string serialNumber = TopCertManager.serialNumber();
            string sn = KeyManager.Instance.GetConnectName() ?? "";
            // Response and request files are named from the key serial and the auth code, for
            // example serial ABC and code XB-1 give ABC_XB-1.json and ABC_XB-1_postData.json in
            // the application base directory.
            string keyHasBeenSignFileName = serialNumber + "_" + authCode + ".json";
            string directoryHasBeenSignFile = AppDomain.CurrentDomain.BaseDirectory;
            string keyHasBeenSignFilePath = Path.Combine(directoryHasBeenSignFile, keyHasBeenSignFileName);
            string keyPosDataFilePath = Path.Combine(directoryHasBeenSignFile, serialNumber + "_" + authCode + "_postData.json");
            JObject jObject = null;
            string certSignBufP7 = string.Empty;
            string certSignBuf = string.Empty;
            string certKmcBuf = string.Empty;
            string certKmcRep1 = string.Empty;
            string certSerialNumber = string.Empty;
            string certNotBefore = string.Empty;
            string certNotAfter = string.Empty;

            // These initial values match the production branch below, so the testModel check alone
            // decides which set of endpoints is used.
            string urlNewCert = "https://certhelper.example:10010/yyt/certHelper/newCert?", urlRecoverCert = "https://certhelper.example:10010/yyt/certHelper/recoverCert?", urlInstallSuccess = "https://certhelper.example:10010/yyt/certHelper/installSuccess?";


            string vendorName = string.Empty;


            if (CommonData.testModel)
            {
                urlNewCert = "http://203.0.113.10:8020/yyt/certHelper/newCert?";
                urlRecoverCert = "http://203.0.113.10:8020/yyt/certHelper/recoverCert?";
                urlInstallSuccess = "http://203.0.113.10:8020/yyt/certHelper/installSuccess?";
            }
            else
            {
                urlNewCert = "https://certhelper.example:10010/yyt/certHelper/newCert?";
                urlRecoverCert = "https://certhelper.example:10010/yyt/certHelper/recoverCert?";
                urlInstallSuccess = "https://certhelper.example:10010/yyt/certHelper/installSuccess?";
            }
            try
            {
         

                if (!KeyManager.Instance.IsDeviceState())
                {
                    MessageBoxView.Show("提示", "请插入key。");
                    textBox.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(authCode))
                {
                    MessageBoxView.Show("提示", "操作码不能为空。");
                    textBox.Focus();
                    return;
                }

                // Any key type other than the one named here falls back to the second vendor name,
                // which GenCsr receives when a new request has to be generated.
                vendorName = KeyManager.Instance.GetKeyType() == VO.KeyEmum.Longmai ? "Longmai" : "HSIC";

                // An auth code containing "XB-" anywhere takes the new-certificate endpoint; every
                // other code takes the recover endpoint. Apart from the URL, the two branches run
                // the same steps.
                if (authCode.Contains("XB-"))
                {
                    // When the key yields no existing certificate text, a fresh request is
                    // generated for the vendor; otherwise the request is built from the
                    // certificate already on the key.
                    if (string.IsNullOrEmpty(TopCertManager.toBase64()))
                    {
                        certBufReq = TopCertManager.GenCsr(vendorName);
                    }
                    else
                    {
                        certBufReq = TopCertManager.GenCsrByCert();
                    }
                    if (string.IsNullOrEmpty(certBufReq))
                    {
                        MessageBoxView.Show("提示", "申请证书失败。");
                        textBox.Focus();
                        return;
                    }

                    urlNewCert = urlNewCert +
                                 "authCode=" + authCode +
                                 "&certBufReq=" + certBufReq +
                                 "&leaveFactoryNo=" + sn;

                    // Only '+' is rewritten, because in a query string '+' is decoded as a space
                    // and the base64 request contains '+'. For example, "ab+c" is sent as
                    // "ab%2Bc". The replacement covers the whole URL, the auth code included.
                    urlNewCert = urlNewCert.Replace("+", "%2B");

                    htmlRet = HttpHelper.GetDataGetHtml(urlNewCert);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet);
                        textBox.Focus();
                        return;
                    }

                    jObject = JObject.Parse(htmlRet);
                    // Only code "1" counts as success; the seven result fields are then all read,
                    // and a missing one throws into the catch. Any other code shows the server's
                    // "define" text.
                    if (jObject["code"].ToString() == "1")
                    {
                        certSignBufP7 = jObject["result"]["certSignBufP7"].ToString();
                        certSignBuf = jObject["result"]["certSignBuf"].ToString();
                        certKmcBuf = jObject["result"]["certKmcBuf"].ToString();
                        certKmcRep1 = jObject["result"]["certKmcRep1"].ToString();
                        certSerialNumber = jObject["result"]["certSerialNumber"].ToString();
                        certNotBefore = jObject["result"]["certNotBefore"].ToString();
                        certNotAfter = jObject["result"]["certNotAfter"].ToString();
                    }
                    else
                    {
                        MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + jObject["define"].ToString() + ")");
                        return;
                    }
                }
                else
                {
                    // Same request generation as the new-certificate branch, repeated for the
                    // recover endpoint.
                    if (string.IsNullOrEmpty(TopCertManager.toBase64()))
                    {
                        certBufReq = TopCertManager.GenCsr(vendorName);
                    }
                    else
                    {
                        certBufReq = TopCertManager.GenCsrByCert();
                    }
                    if (string.IsNullOrEmpty(certBufReq))
                    {
                        MessageBoxView.Show("提示", "申请证书失败。");
                        textBox.Focus();
                        return;
                    }

                    urlRecoverCert = urlRecoverCert +
                                     "authCode=" + authCode +
                                     "&certBufReq=" + certBufReq +
                                     "&leaveFactoryNo=" + sn;
                    // Same '+' to %2B rewrite as in the new-certificate branch, so base64 values
                    // survive query decoding.
                    urlRecoverCert = urlRecoverCert.Replace("+", "%2B");

                    htmlRet = HttpHelper.GetDataGetHtml(urlRecoverCert);
                    if (htmlRet.Contains("Network error"))
                    {
                        MessageBoxView.Show("提示", htmlRet);
                        textBox.Focus();
                        return;
                    }

                    jObject = JObject.Parse(htmlRet);
                    if (jObject["code"].ToString() == "1")
                    {
                        certSignBufP7 = jObject["result"]["certSignBufP7"].ToString();
                        certSignBuf = jObject["result"]["certSignBuf"].ToString();
                        certKmcBuf = jObject["result"]["certKmcBuf"].ToString();
                        certKmcRep1 = jObject["result"]["certKmcRep1"].ToString();
                        certSerialNumber = jObject["result"]["certSerialNumber"].ToString();
                        certNotBefore = jObject["result"]["certNotBefore"].ToString();
                        certNotAfter = jObject["result"]["certNotAfter"].ToString();
                    }
                    else
                    {
                        MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + jObject["define"].ToString() + ")");
                        return;
                    }
                }

              // The signing certificate is installed before the encryption certificate. On either
              // failure, the last server response and postData are written to the two files named
              // above, and the install-success call is never made.
              bool rcode = TopCertManager.InstallSignCert(certSignBufP7);
                if (!rcode)
                {
                    File.WriteAllText(keyHasBeenSignFilePath, jObject.ToString());
                    File.WriteAllText(keyPosDataFilePath, postData);
                    MessageBoxView.Show("提示", "安装签名证书失败。");
                    textBox.Focus();
                    return;
                }

                // The encryption certificate is installed from the signing buffer together with
                // the two key-management values returned by the server.
                rcode = TopCertManager.InstallEncCert(certSignBuf, certKmcBuf, certKmcRep1);
                if (!rcode)
                {
                    File.WriteAllText(keyHasBeenSignFilePath, jObject.ToString());
                    File.WriteAllText(keyPosDataFilePath, postData);
                    MessageBoxView.Show("提示", "安装加密证书失败。");
                    textBox.Focus();
                    return;
                }
                
                urlInstallSuccess = urlInstallSuccess +
                                    "authCode=" + authCode +
                                    "&leaveFactoryNo=" + sn +
                                    "&sn=" + System.Numerics.BigInteger.Parse("0" + certSerialNumber, System.Globalization.NumberStyles.AllowHexSpecifier).ToString() +
                                    "&certSignBuf=" + certSignBuf +
                                    "&certKmcBuf=" + certKmcBuf;
                // The '+' rewrite is repeated here because certSignBuf and certKmcBuf are base64
                // and go into this query string as well.
                urlInstallSuccess = urlInstallSuccess.Replace("+", "%2B");

                htmlRet = HttpHelper.GetDataGetHtml(urlInstallSuccess);
                if (htmlRet.Contains("Network error"))
                {
                    MessageBoxView.Show("提示", htmlRet);
                    textBox.Focus();
                    return;
                }


                jObject = JObject.Parse(htmlRet);
                // Success shows the validity range in the long date pattern and resets all tabs; a
                // non-"1" code leaves the page as it is and shows the server's "define" text.
                if (jObject["code"].ToString() == "1")
                {
                    MessageBoxView.Show("提示", "证书发证成功! 有效期: " + string.Format("{0:D}", Convert.ToDateTime(certNotBefore)) + "~" + string.Format("{0:D}", Convert.ToDateTime(certNotAfter)));
                    ResetTab();
                }
                else
                {
                    MessageBoxView.Show("提示", "系统异常，请联系人工客服。(" + jObject["define"].ToString() + ")");
                }

            }
            catch (Exception ex)
            {
                // The last response text is logged with the exception, so a parse failure records
                // the body that caused it.
                LogHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name + ",htmlRet = " + htmlRet, ex);
                MessageBoxView.Show("提示", "系统异常，请联系人工客服。");
            }
        }

        /// <summary>
        /// 不满足条件 继续延期
        /// </summary>
        private void OnNoPostPone_Click(object param)
        {
            // Reached from a bound command and only swaps the certificate page; no checks are made
            // here.
            CertificatePage = userControlNoPostPone;
        }

        /// <summary>
        /// 跳转智慧终端
        /// </summary>
        private void OnJumpControlNavig_Click(object param)
        {
            //跳转到智慧终端页面
            MainViewModel.GetInstance().userControlAPPCenter.SetTabSel(3);
            // After the app center tab index is set to 3 on the main view model's control, the
            // certificate slot also shows the same navigation list control that NavigPage holds.
            CertificatePage = userControlNavigList;
        }

        #region user form
        /// <summary>
        /// Each page property stores the control and raises a change with its own name, so bindings
        /// in the views refresh; assigning the control already shown still raises the event.
        /// </summary>
        public UserControl CertificatePage
        {
            get
            {
                return _certificatePage;
            }
            set
            {
                _certificatePage = value;
                OnPropertyChanged("CertificatePage");
            }
        }

        /// <summary>
        /// 发票管理 页面
        /// </summary>
        public UserControl SignPage
        {
            // Initial value comes from ResetTab; no handler here changes it afterwards.
            get
            {
                return _signPage;
            }
            set
            {
                _signPage = value;
                OnPropertyChanged("SignPage");
            }
        }
        /// <summary>
        /// 资料管理 页面
        /// </summary>
        public UserControl MovePage
        {
            // Initial value comes from ResetTab; no handler here changes it afterwards.
            get
            {
                return _movePage;
            }
            set
            {
                _movePage = value;
                OnPropertyChanged("MovePage");
            }
        }

        /// <summary>
        /// 智慧设备 
        /// </summary>
        public UserControl NavigPage
        {
            // Initial value comes from ResetTab; OnJumpControlNavig_Click puts the same control
            // into CertificatePage but leaves this property unchanged.
            get
            {
                return _navigPage;
            }
            set
            {
                _navigPage = value;
                OnPropertyChanged("NavigPage");
            }
        }

        /// <summary>
        /// 安装驱动 
        /// </summary>
        public UserControl SelfPage
        {
            // Initial value comes from ResetTab; no handler here changes it afterwards.
            get
            {
                return _selfPage;
            }
            set
            {
                _selfPage = value;
                OnPropertyChanged("SelfPage");
            }
        }
        #endregion
    }

    /// <summary>
    /// 更新检测 Tab-->检测更新
    /// </summary>
    public class InspectModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Created with the view model, so inspectProcess is non-null until it is replaced through
        /// the setter.
        /// </summary>
        private ClientTool.Modules.InspectProcess _inspectProcess = new ClientTool.Modules.InspectProcess();
        #endregion

        #region Properties
        /// <summary>
        /// 检测项集合
        /// </summary>
        public ClientTool.Modules.InspectProcess inspectProcess
        {
            get { return _inspectProcess; }
            // The change is raised only when the whole process object is replaced; changes inside
            // the object must notify on their own.
            set { _inspectProcess = value; OnPropertyChanged("inspectProcess"); }
        }
        #endregion
    }

    /// <summary>
    /// APP中心 Tab-->一键体检
    /// </summary>
    public class ItemCheckModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Plain auto-property with no change notification, so a binding reads it once unless
        /// something else refreshes it.
        /// </summary>
        public string CheckItemName { get; set; }
        /// <summary>
        /// Replacing the collection raises Items; adding or removing items is reported by the
        /// ObservableCollection itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ClientTool.Modules.CheckItem> Items
        {
            get { return _items; }
            set { _items = value; OnPropertyChanged("Items"); }
        }
        /// <summary>
        /// Raises a change on every assignment, so bindings to the popup state refresh each time it
        /// is set.
        /// </summary>
        public bool PopupIsOpen { get { return popupIsOpen; } set { popupIsOpen = value; OnPropertyChanged("PopupIsOpen"); } }
        #endregion

        #region Variables
        private System.Collections.ObjectModel.ObservableCollection<ClientTool.Modules.CheckItem> _items = new System.Collections.ObjectModel.ObservableCollection<ClientTool.Modules.CheckItem>();
        /// <summary>
        /// The popup flag starts true, so the popup is open when the view first binds, until
        /// something sets it false.
        /// </summary>
        private bool popupIsOpen = true;
        #endregion
    }
}
