/*
 * Drives the environment inspection and repair panel through one InspectProcess object that holds
 * the status texts and progress value. Outside code runs a check as a sequence of calls:
 * InitDataSource, then ControlUpdateDataSource (bar 10 to 30, also storing the project name),
 * ControlUpdateSysDataSource (40 to 60) and ControlUpdateBrowserDataSource (70 to 100), which
 * swaps the checking panel for the completed panel. The repair button starts a chain of
 * thread-pool tasks: a first fix step, a download of an installer to 1.exe in the base directory
 * with retries, a second fix step, and a run of the installer. A UI-thread continuation then
 * reports the outcome. tempProjectName, set by the software check, decides what is downloaded and
 * how the installer is run.
 */
using ClientTool.Data;
using ClientTool.Modules;
using ClientTool.Controls.AppCenterControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClientTool.ViewModels;
using ClientTool.Helper;

namespace ClientTool.Views.TabControl
{
    /// <summary>
    /// UserControlInspect.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlInspect : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared by every step method and by the repair tasks; InitDataSource makes it the
        /// DataContext.
        /// </summary>
        private InspectProcess inspectProcess;
        /// <summary>
        /// Retry counter for the repair download loop, read again by the final continuation; a
        /// value above 100 means the installer file never appeared and the repair is reported as
        /// failed.
        /// </summary>
        private int flagNotTooMuch = 0;
        /// <summary>
        /// 初始化
        /// </summary>
        public UserControlInspect()
        {
            this.InitializeComponent();

            this.inspectProcess = new InspectProcess();
        }

        /// <summary>
        /// Captured by ControlUpdateDataSource and reused by the repair flow and both recheck
        /// handlers, so it stays empty until a software check has run.
        /// </summary>
        private string tempProjectName = "";
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void InitDataSource()
        {
            // Drops the results of any earlier check; if Headers is still null, the tree view is
            // bound to null below.
            if (InspectItemInit.Instance.Headers != null)
            {
                InspectItemInit.Instance.Headers.Clear();
            }
            this.spChecking.Visibility = System.Windows.Visibility.Visible;
            this.spComplete.Visibility = System.Windows.Visibility.Collapsed;

            this.DataContext = this.inspectProcess;
            this.treeViewInspect.ItemsSource = InspectItemInit.Instance.Headers;

            this.inspectProcess.TxtName = "正在检测驱动安装环境";
            this.inspectProcess.TxtContent = "请您耐心等待...";
            this.inspectProcess.BarValue = 0;
        }
        /// <summary>
        /// Unlike InitDataSource, this leaves the tree data and DataContext as they are, so the
        /// last check's results stay bound during repair.
        /// </summary>
        public void InitFixDataSource()
        {

            this.spChecking.Visibility = System.Windows.Visibility.Visible;
            this.spComplete.Visibility = System.Windows.Visibility.Collapsed;
            this.inspectProcess.TxtName = "正在进行环境修复";
            this.inspectProcess.TxtContent = "请您耐心等待...";
            this.inspectProcess.BarValue = 0;
        }
        /// <summary>
        /// 软件类
        /// </summary>
        /// <param name="listStr"></param>
        /// <returns></returns>
        public bool ControlUpdateDataSource(List<string> listStr,string temp)
        {

            this.spChecking.Visibility = System.Windows.Visibility.Visible;
            this.spComplete.Visibility = System.Windows.Visibility.Collapsed;
            this.tempProjectName = temp;
            this.inspectProcess.TxtName = "正在检测软件控件";
            this.inspectProcess.TxtContent = "请您耐心等待   ...";
            this.inspectProcess.BarValue = 10;

            // The software check result is what this method returns; the bar moves from 10 to 30
            // around this call.
            bool isSuccess = InspectItemInit.Instance.UpdateDataSource(listStr);

            this.inspectProcess.BarValue = 30;
            this.inspectProcess.TxtContent = "请您耐心等待...";
            return isSuccess;
        }
        public bool FixControlUpdateDataSource()
        {

            this.inspectProcess.TxtName = "正在修复软件控件";
            this.inspectProcess.TxtContent = "请您耐心等待   ...";
            bool isSuccess = false;

            this.inspectProcess.TxtContent = "请您耐心等待...";
            return isSuccess;
        }
        /// <summary>
        /// 系统
        /// </summary>
        /// <param name="systemInfo"></param>
        public void ControlUpdateSysDataSource(SystemInfo systemInfo)
        {
            this.inspectProcess.TxtName = "正在检测操作系统";
            this.inspectProcess.TxtContent = "请您耐心等待   ...";
            this.inspectProcess.BarValue = 40;
            InspectItemInit.Instance.UpdateSysDataSource(systemInfo);

            this.inspectProcess.BarValue = 60;
            this.inspectProcess.TxtContent = "请您耐心等待...";
        }
        //网页插件
        public bool ControlUpdateBrowserDataSource(List<string> listStr)
        {

            this.inspectProcess.TxtContent = "请您耐心等待   ...";
            this.inspectProcess.TxtName = "正在检测IE浏览器";
            this.inspectProcess.BarValue = 70;
            bool isSuccess = InspectItemInit.Instance.UpdateBrowserDataSource(listStr);
            this.inspectProcess.BarValue = 100;

            this.inspectProcess.TxtContent = "";
            this.inspectProcess.TxtComplete = "检测已完成";
            // Last step of a check, so it is the one that switches spChecking to spComplete; the
            // earlier step methods must be called before it for the bar to rise in order.
            this.spChecking.Visibility = System.Windows.Visibility.Collapsed;
            this.spComplete.Visibility = System.Windows.Visibility.Visible;
            return isSuccess;
        }
        /// <summary>
        /// Change template view
        /// </summary>
        /// <param name="blSuccess"></param>
        public void changeView(bool blSuccess)
        {
            if (blSuccess)
            {
                this.spRepairCheck.Visibility = System.Windows.Visibility.Collapsed;
                this.spRepeatCheck.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.spRepairCheck.Visibility = System.Windows.Visibility.Visible;
                this.spRepeatCheck.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 进度条
        /// </summary>
        /// <param name="iSleep"></param>
        public void RunBar(int iSleep)
        {
            while (this.inspectProcess.BarValue < 90)
            {
                Thread.Sleep(iSleep);
                Dispatcher.Invoke(new Action(delegate
                {
                    this.inspectProcess.BarValue = this.inspectProcess.BarValue + 1;
                }));
            }
        }
        /// <summary>
        /// 点击重新检查按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRepeatCheck_Click(object sender, RoutedEventArgs e)
        {
            // State 3 is the only CheckManager state that allows a recheck; any other state shows
            // a retry-later message and returns without marking the event handled.
            if(CheckManager.GetInstance().GetCheckStateFlag()!=3)
            {
                MessageBoxView.Show("提示","请在完成后重试");
                return ;
            }
            e.Handled = true;
            MainViewModel.GetInstance().GetUpdateSource(tempProjectName, false,false);
        }
        /// <summary>
        /// This label handler skips the state check the button performs and always starts a
        /// recheck.
        /// </summary>
        private void labRepeatCheck_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            MainViewModel.GetInstance().GetUpdateSource(tempProjectName, false,false);
        }
        /// <summary>
        /// 修复按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRepair_Click(object sender, RoutedEventArgs e)
        {
            // Stays disabled until the final continuation re-enables it, so a second repair chain
            // cannot be started from this button while one runs.
            btnRepair.IsEnabled=false;
            InitFixDataSource();
            // task1 runs the first fix step on the thread pool; its continuation updates the text
            // on the UI thread, because FromCurrentSynchronizationContext captures the context of
            // this UI-thread handler.
            Task task1 = Task.Factory.StartNew(() =>
            {
                CheckManager.GetInstance().AutoFixStep1();

            });
            task1.ContinueWith((t) =>
            {
                inspectProcess.TxtName = "正在下载安装包";
                inspectProcess.TxtContent = "请您耐心等待   ...";
            }, TaskScheduler.FromCurrentSynchronizationContext());
            // task2 starts at once but first blocks on task1, so the download begins only after
            // step 1. Exceptions are caught and logged inside, so task2 still completes normally
            // and later tasks go on.
            Task task2 = Task.Factory.StartNew(() =>
            {
                try
                {
                    Task.WaitAll(task1);
                    CheckManager checkManager = CheckManager.GetInstance();
                    // The same fixed path is used by the final task; an existing file there is
                    // deleted first, so the existence check below only sees a new download.
                    string fullName = AppDomain.CurrentDomain.BaseDirectory + "1.exe";
          
                    Downloader.DownloadPackage package = new Downloader.DownloadPackage();
                    // When AutoFixType is false nothing is downloaded, but UsedProject is still
                    // set.
                    if (checkManager.AutoFixType())
                    {
                        AutoFix autoFix = AutoFix.GetInstance();
                        var info = new System.IO.FileInfo(fullName);
                        try
                        {

                            if (info.Exists)
                            {
                                List<string> filePaths = new List<string>();
                                filePaths.Add(info.FullName);
                                autoFix.DeleteFile(filePaths, true);
                            }
                            else
                            {
                                LogHelper.WriteLog("下载路径已经预备，无旧的文件");
                            }

                        }
                        catch (Exception ex)
                        {

                        }
                        DateManager dt = new DateManager();
                        // The JSON built from the project name is assigned to package.Address as
                        // it is.
                        string strJson = dt.MakeDownloadJson(tempProjectName);

                        LogHelper.WriteLog(strJson);
                        package.Address = strJson;

                        package.FileName = fullName;
                        autoFix.DownloadSetup(package);

                        try
                        {
                            int Status=1;
                            // Polls for the file after each DownloadSetup and calls it again while
                            // the file is missing, with no delay of its own. If the file never
                            // appears, the counter runs 0, 1, …, 101, so there is one download
                            // plus 101 retries before the loop stops.
                            flagNotTooMuch = 0;
                            while (Status == 1)
                            {
                                string path = AppDomain.CurrentDomain.BaseDirectory;
                                LogHelper.WriteLog("下载路径");
                                LogHelper.WriteLog(path);
                                LogHelper.WriteLog("下载项目");
                                LogHelper.WriteLog(tempProjectName);
                                info = new System.IO.FileInfo(path + "1.exe");
                                if (info.Exists || flagNotTooMuch > 100)
                                {
                                    Status = 0;
                                }
                                else
                                {
                                    LogHelper.WriteErrorLog("下载失败开始重新下载，第" + flagNotTooMuch + "次尝试");
                                    flagNotTooMuch++;
                                    autoFix.DownloadSetup(package);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog("下载出错：", ex);
                        }
                    }
                    checkManager.UsedProject = tempProjectName;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("下载安装包出错：", ex);
                }
            });

            task2.ContinueWith((t) =>
            {
                inspectProcess.TxtName = "正在修复冲突项";
                inspectProcess.TxtContent = "请您耐心等待 ...";
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // task3 waits for both earlier tasks, runs the second fix step, and submits a
            // successful fix state once AutoFixStep2 returns without throwing.
            Task task3 = Task.Factory.StartNew(() =>
            {
                try
                {
                    Task.WaitAll(task1, task2);
                    LogHelper.WriteLog("开始修复，释放锁定，删除冲突");
                    CheckManager.GetInstance().AutoFixStep2();
                    LogHelper.WriteLog("提交修复成功的消息");
                    QuestionSub.GetInstance().UpdateFixState(true, "", "", "");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("修复冲突出错：", ex);
                }
            });

            task3.ContinueWith((t) =>
            {

            }, TaskScheduler.FromCurrentSynchronizationContext());

            // The final task waits for all three tasks and then starts the downloaded installer.
            // Its exceptions are caught inside, so the UI continuation below runs in every case.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Task.WaitAll(task1, task2,task3);
                    CheckManager checkManager = CheckManager.GetInstance();
                    checkManager.UsedProject = tempProjectName;
                    if (checkManager.AutoFixType())
                    {
                        List<string> setupPath = new List<string>();
                        string fullName = AppDomain.CurrentDomain.BaseDirectory + "1.exe";
                        setupPath.Add(fullName);

                        AutoFix autoFix = AutoFix.GetInstance();
                        // Two named project variants get a longer sequence: close the proxy, run
                        // the installer and wait, delete one registry tree, call PidKill with
                        // 9655, pause 2 seconds, start the three programs in servicePaths, call
                        // PidWait with 9655, then start the program in kitPaths.
                        if (tempProjectName == "龙脉_工具发证延期版" || tempProjectName == "华申_工具发证延期版")
                        {
                            autoFix.CloseProxy();
                            autoFix.StartProgramWait(setupPath);
                            List<string> registPaths = new List<string>() { "HKEY_CURRENT_USER|Software\\Microsoft\\Windows\\CurrentVersion\\Ext\\Settings\\{40CAB063-EF31-4FF6-B512-E1E4E454EB19}|" };
                            autoFix.DeleteRegistTree(registPaths);
                            List<string> servicePaths = new List<string>()
                            {
                                "C:\\Program Files (x86)\\ixnoBex\\TopCertKit\\TopCertKitSrv.exe",
                                "C:\\Program Files (x86)\\mPlugin\\mPluginW32.exe",
                                "C:\\Program Files (x86)\\mPluginBRITETOR\\mPluginW32.exe"
                            };
                            autoFix.PidKill(9655);
                            Thread.Sleep(2000);
                            autoFix.StartProgram(servicePaths);
                            LogHelper.WriteLog("等待端口9655退出");
                            autoFix.PidWait(9655, 0);
                            List<string> kitPaths = new List<string>() { "C:\\Program Files (x86)\\ixnoBex\\TopCertKit\\TopCertKit.exe" };
                            autoFix.StartProgram(kitPaths);
                        }
                        else
                        {
                            // Otherwise, when listNeedFixRegist has entries, the installer is
                            // started through StartProgramWait and FixRegist runs after it; with
                            // none queued, the installer is started with StartProgram and not
                            // waited on.
                            if (checkManager.listNeedFixRegist.Count() > 0)
                            {
                                LogHelper.WriteLog("启动安装程序：" + setupPath[0]);
                                autoFix.StartProgramWait(setupPath);
                                autoFix.FixRegist(checkManager.listNeedFixRegist);
                            }
                            else
                            {
                                LogHelper.WriteLog("启动安装程序：" + setupPath[0]);
                                autoFix.StartProgram(setupPath);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("启动安装程序出错：", ex);
                }
            }).ContinueWith((t) =>
            {
                // Runs on the UI thread after the whole chain: shows the completed panel, offers
                // recheck through changeView(true) and re-enables the button before deciding the
                // outcome.
                inspectProcess.TxtContent = "";
                inspectProcess.TxtComplete = "修复已完成";
                inspectProcess.BarValue = 100;
                this.spChecking.Visibility = System.Windows.Visibility.Collapsed;
                this.spComplete.Visibility = System.Windows.Visibility.Visible;
                changeView(true);
                btnRepair.IsEnabled = true;
                // A counter above 100 means the download loop gave up; the failure is shown and
                // submitted, and the success prompt is skipped.
                if (flagNotTooMuch > 100)
                {
                    inspectProcess.TxtComplete = "修复失败";
                    MessageBoxView.Show("下载失败", "下载失败，请尝试更换网络");
                    QuestionSub.GetInstance().UpdateFixState(false, "下载重试次数超过100次", tempProjectName, "程序自动提交");
                    return;
                }
                // Show returns a nullable bool whose Value is read directly; choosing the first
                // button calls OnAfterServer_Click and selects tab index 3 of ucAfterServer.
                bool blPass = MessageBoxView.Show("提示", "请尝试是否修复成功，并提交", null, true, "已修复", "未修复").Value;
                if (blPass)
                {
                    MainViewModel mainVM = MainViewModel.GetInstance();
                    mainVM.OnAfterServer_Click(null);
                    mainVM.ucAfterServer.SetTabSel(3);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

        }

        /// <summary>
        /// Sets the bar directly, bypassing the fixed values the step methods use.
        /// </summary>
        public void setBarValue(float a)
        {
            this.inspectProcess.BarValue = a;
        }
        /// <summary>
        /// 显示所有信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShowAllErroInfo(object sender, MouseButtonEventArgs e)
        {
            InspectItem item = treeViewInspect.SelectedValue as InspectItem;
            // The error details come from the clicked TextBlock's Tag, not from the tree
            // selection; a null Tag throws at the ToString call below.
            TextBlock btnInfo = (TextBlock)sender;
            UserControlErroInfo ucErroInfo = new UserControlErroInfo();
            
            ucErroInfo.GetErrorInfo(btnInfo.Tag.ToString());
            ucErroInfo.ShowDialog();
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Controls.MediaElement)sender).Position = ((System.Windows.Controls.MediaElement)sender).Position.Add(TimeSpan.FromMilliseconds(1));
        }
    }
}
