/*
 * Drives the main window. One shared view model owns the three tab controls and the commands.
 * Start runs a background thread that opens the key, refreshes the info tab, then loops waiting
 * for device events. GetUpdateSource switches to the inspection page and runs the project, system
 * and browser checks on a worker task. It marshals each result onto the inspection control's UI
 * thread in order and ends with the combined pass or fail view.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientTool.Commands;
using ClientTool.Controls.AppCenterControl;
using ClientTool.Views;
using ClientTool.Views.TabControl;

namespace ClientTool.ViewModels
{
    /// <summary>
    /// 主窗口：设备信息、APP中心、售后服务
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private static MainViewModel instance;
        private int selTabIndex = 0;

        /// <summary>
        /// These controls are created with the view model, so it must be constructed on a UI
        /// thread, as MainWindow's constructor does.
        /// </summary>
        public UserControlInfo ucInfo { get; } = new UserControlInfo();
        public UserControlAPPCenter userControlAPPCenter { get; } = new UserControlAPPCenter();
        public UserControlAfterServer ucAfterServer { get; } = new UserControlAfterServer();

        /// <summary>
        /// 签章测试
        /// </summary>
        public MainCommand TestCommand { get; set; }

        /// <summary>
        /// 金色龙脉签章测试
        /// </summary>
        public MainCommand TestGoldKeyCommand { get; set; }

        /// <summary>
        /// 一键体检：检测所选项目
        /// </summary>
        public MainCommand CheckCommand { get; set; }

        public int SelTabIndex
        {
            get { return selTabIndex; }
            set { selTabIndex = value; OnPropertyChanged("SelTabIndex"); }
        }

        public static MainViewModel GetInstance()
        {
            if (instance == null)
            {
                instance = new MainViewModel();
            }
            return instance;
        }

        private MainViewModel()
        {
            TestCommand = new MainCommand(OnTest_Click);
            // Both test commands run the same handler, so the two buttons behave identically.
            TestGoldKeyCommand = new MainCommand(OnTest_Click);
            // Reads the selected item name when the command runs, not when it is built; with
            // nothing selected the user is prompted and no tab changes.
            CheckCommand = new MainCommand(o => GetUpdateSource(ucAfterServer.ucItemCheck.itemCheckModel.CheckItemName, true, true));
        }

        /// <summary>
        /// 读取已插入的 Key，并开始监听 Key 的插拔
        /// </summary>
        public void Start()
        {
            // A background thread is used because WaitForDevEvent blocks; IsBackground lets the
            // process exit while it waits.
            Thread thread = new Thread(() =>
            {
                InitDevice();
                NoticeCertificateRefresh(true);
                WatchDevice();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void WatchDevice()
        {
            // This loop never exits. Event 1 reopens and verifies the key, then refreshes with
            // true; event 2 refreshes with false; any other value waits again.
            while (true)
            {
                uint devEvent = KeyManager.Instance.WaitForDevEvent();
                if (devEvent == 1)
                {
                    InitDevice();
                    NoticeCertificateRefresh(true);
                }
                else if (devEvent == 2)
                {
                    // UserControlInfo clears the view and closes the key.
                    NoticeCertificateRefresh(false);
                }
            }
        }

        /// <summary>
        /// 打开插入的 Key 并校验口令；口令锁死时打开解锁窗口
        /// </summary>
        public void InitDevice()
        {
            // A nonzero OpenDevice result returns without any dialog, and the caller still
            // refreshes the info view.
            if (KeyManager.Instance.OpenDevice() != 0)
            {
                return;
            }
            // The dialogs must be created on the UI thread. Invoke blocks this background thread
            // until they close, so no device events are read meanwhile.
            Application.Current.Dispatcher.Invoke(() =>
            {
                WindowVerifyPIN windowVerifyPIN = new WindowVerifyPIN(KeyManager.Instance.KeyReader);
                // The init window opens only when verification was not confirmed and the PIN is
                // reported locked; a cancel with retries left just returns.
                if (windowVerifyPIN.ShowDialog() != true && KeyManager.Instance.IsPINLocked())
                {
                    new WindowInitDevice().ShowDialog();
                }
            });
        }

        public void NoticeCertificateRefresh(bool status)
        {
            ucInfo.RefreshKeyInfo(status);
        }

        /// <summary>
        /// 检测项目的安装环境，逐步更新检测页
        /// </summary>
        /// <param name="projectName">项目名</param>
        /// <param name="selTab">切换到检测修复页</param>
        /// <param name="prompt">未选择项目时提示</param>
        public void GetUpdateSource(string projectName, bool selTab, bool prompt)
        {
            // A null or empty project returns before any tab change; prompt false lets silent
            // callers skip the message.
            if (string.IsNullOrEmpty(projectName))
            {
                if (prompt)
                {
                    MessageBoxView.Show("提示", "请先选择检测项目。");
                }
                return;
            }
            if (selTab)
            {
                OnAfterServer_Click(null);
                // Main tab 2 is selected first so the after-sales panel is showing, then its inner
                // index 1, the page these checks fill.
                ucAfterServer.SetTabSel(1);
            }
            UserControlInspect inspect = ucAfterServer.ucInspect;
            // Runs on the caller's thread before the worker starts, so the page is reset before
            // any result arrives.
            inspect.InitDataSource();
            Task.Factory.StartNew(() =>
            {
                CheckManager checkManager = CheckManager.GetInstance();
                try
                {
                    List<string> softwareInfo = checkManager.CheckSoftwareInfo(projectName);
                    // Each Invoke waits for its UI update, so results appear in order: project
                    // items, system, browser, then the final view.
                    bool isOk = inspect.Dispatcher.Invoke(() => inspect.ControlUpdateDataSource(softwareInfo, projectName));
                    SystemInfo systemInfo = checkManager.CheckSystemInfo();
                    inspect.Dispatcher.Invoke(() => inspect.ControlUpdateSysDataSource(systemInfo));
                    List<string> browserInfo = checkManager.CheckBrowserInfo();
                    // isOk is true only if both the project update and the browser update report
                    // success; the system step does not affect it.
                    isOk = inspect.Dispatcher.Invoke(() => inspect.ControlUpdateBrowserDataSource(browserInfo)) && isOk;
                    inspect.Dispatcher.Invoke(() => inspect.changeView(isOk));
                }
                catch (Exception ex)
                {
                    // Any exception skips the remaining steps and the final view; the check state
                    // is set to 3 and the error is logged.
                    checkManager.SetCheckStateFlag(3);
                    LogHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            });
        }

        public void OnAfterServer_Click(object param)
        {
            SelTabIndex = 2;
        }

        /// <summary>
        /// 签章测试：打开设备信息的签章页，由它启动签章程序并显示签章
        /// </summary>
        private void OnTest_Click(object param)
        {
            SelTabIndex = 0;
            // Main tab 0 must be selected first so the info control is showing; its index 2 holds
            // the seal page.
            ucInfo.tabControl.SelectedIndex = 2;
        }
    }
}
