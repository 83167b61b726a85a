/*
 * Shows USB key and certificate details in two list views, plus a seal image fetched through an
 * external program. Selecting a tab swaps the tab icons and reloads the rows for the sign
 * certificate (tab 0) or the encryption certificate (any other tab). Tab 2 also starts
 * DjProcess\Form1.exe hidden. A watcher on that same DjProcess folder reads each written .txt
 * file, turns its fourth '@'-separated field into the seal image, then deletes the file and kills
 * Form1. Static deviceStatus, axTools and deviceInfos hold the shown state, and every change to
 * deviceInfos runs on the UI dispatcher.
 */
using ClientTool.Helper;
using ClientTool.Modules;
using ClientTool.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ClientTool.Views.TabControl
{
    /// <summary>
    /// UserControlInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlInfo : UserControl
    {
        /// <summary>
        /// Watches for text files written under the DjProcess folder, the folder that also holds
        /// the Form1.exe launched from tab 2.
        /// </summary>
        private FileSystemWatcher watch = new FileSystemWatcher();
        public UserControlInfo()
        {
            InitializeComponent();

            // All status panels and both device-ID boxes bind to the one static deviceStatus, so a
            // single property change updates the sign and encryption views together.
            spSignTry.DataContext = deviceStatus;
            spEncryptTry.DataContext = deviceStatus;
            spSignNormal.DataContext = deviceStatus;
            spEncryptNormal.DataContext = deviceStatus;
            txtSignDevID.DataContext = deviceStatus;
            txtEncryptDevID.DataContext = deviceStatus;
            gridSeal.DataContext = axTools;
            // Both list views share the same deviceInfos collection; the bSignFlag passed to
            // GetKeyInfo, not the list, decides which certificate's rows are shown.
            listViewSignInfo.ItemsSource = deviceInfos;
            listViewEncryptInfo.ItemsSource = deviceInfos;
            // Tab 0 is also the starting value of oldSelTabIndex, so this assignment does not
            // trigger a reload in tabControl_SelectionChanged.
            tabControl.SelectedIndex = 0;

            // Setting Path throws ArgumentException if the DjProcess directory does not exist,
            // which would make the constructor fail.
            watch.Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DjProcess");
            watch.NotifyFilter = NotifyFilters.LastWrite;
            watch.Filter = "*.txt";
            watch.IncludeSubdirectories = true;
            watch.Changed += new FileSystemEventHandler(OnChanged);
            // Raising is turned on only after the handler is attached, so no event fires before
            // OnChanged is wired.
            watch.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Once the file is read, it is deleted and every "Form1"
        /// process killed, even when parsing the file fails.
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            bool read = false;
            try
            {
                string content = File.ReadAllText(e.FullPath);
                // The flag is set only after the whole file was read, so a failure in GetSealImg
                // still leads to delete and kill, but a failed read does not.
                read = true;
                GetSealImg(content);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // A single write can raise Changed more than once. A read that fails while the seal
                // program still writes leaves the file for the next event; once the file is gone, a
                // later event has nothing left to delete or stop.
                if (read)
                {
                    File.Delete(e.FullPath);
                    StopProcess("Form1");
                }
            }
        }

        /// <summary>
        /// Kills every process with the given name. The catch sits outside the loop, so an
        /// exception from one Kill skips the remaining processes and is only logged.
        /// </summary>
        public static void StopProcess(string processName)
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Called with true to rebuild the rows for the current tab's certificate, or with false to
        /// clear rows, reset the description, show the seal placeholder and close the device.
        /// </summary>
        public void RefreshKeyInfo(bool status)
        {
            if (status)
            {
                ReadKeyInfo();
            }
            else
            {
                ClearKeyInfo();
            }
        }

        /// <summary>
        /// An empty value shows the placeholder canvas (VisCvs2). Otherwise VisCvs1 is shown and
        /// the text after the third '@' is decoded as a base64 image; for "a@b@c@XYZ" that is
        /// "XYZ".
        /// </summary>
        private static void GetSealImg(string val)
        {
            try
            {
                if (string.IsNullOrEmpty(val))
                {
                    axTools.VisCvs1 = Visibility.Hidden;
                    axTools.VisCvs2 = Visibility.Visible;
                }
                else
                {
                    // The canvases are switched before the split, so if the value has fewer than
                    // four '@'-separated fields, the index error is logged, VisCvs1 stays visible
                    // and SealImg keeps its previous image.
                    axTools.VisCvs1 = Visibility.Visible;
                    axTools.VisCvs2 = Visibility.Hidden;
                    string base64Img = val.Split('@')[3];
                    axTools.SealImg = CommonHelper.ConvertToImageSource(base64Img);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same canvas state as the empty-value branch of GetSealImg, but it leaves SealImg as it
        /// is.
        /// </summary>
        private static void ClearSealImg()
        {
            try
            {
                axTools.VisCvs1 = Visibility.Hidden;
                axTools.VisCvs2 = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private static ObservableCollection<DeviceInfo> deviceInfos = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// curSelTabIndex picks the certificate (0 is sign, anything else is encryption) and the
        /// clipboard header. oldSelTabIndex filters repeated SelectionChanged events for the same
        /// tab.
        /// </summary>
        private static int curSelTabIndex = 0;
        private static int oldSelTabIndex = 0;

        private static DeviceStatus deviceStatus = new DeviceStatus();
        private static AxTools axTools = new AxTools();

        /// <summary>
        /// Indexes 0 and 1 highlight the sign or encrypt icon. Index 2 shows both unfocused and
        /// starts Form1.exe on a pool thread each time the tab is selected.
        /// </summary>
        private void RefreshTabImg(int selIndex)
        {
            if (selIndex == 0)
            {
                imgSign.Source = CommonHelper.UrlToImage("pack://application:,,,/Images/Seal_focus.png");
                imgEncrypt.Source = CommonHelper.UrlToImage("pack://application:,,,/Images/Encrypt.png");
            }
            else if (selIndex == 1)
            {
                imgSign.Source = CommonHelper.UrlToImage("pack://application:,,,/Images/Seal.png");
                imgEncrypt.Source = CommonHelper.UrlToImage("pack://application:,,,/Images/Encrypt_focus.png");
            }
            else if (selIndex == 2)
            {
                imgSign.Source = CommonHelper.UrlToImage("pack://application:,,,/Images/Seal.png");
                imgEncrypt.Source = CommonHelper.UrlToImage("pack://application:,,,/Images/Encrypt.png");

                //打开签章窗口
                Task task = new Task(() =>
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DjProcess\\Form1.exe");
                    Process myprs = new Process();
                    myprs.StartInfo.FileName = path;
                    myprs.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myprs.Start();
                    // Dispose frees only this Process object's handle; the started program keeps
                    // running until StopProcess kills it.
                    myprs.Dispose();
                });
                task.Start();
            }
        }

        /// <summary>
        /// Tab 0 reads the sign certificate; tabs 1 and 2 both read the encryption certificate.
        /// </summary>
        private static void ReadKeyInfo()
        {
            GetKeyInfo(curSelTabIndex == 0, KeyManager.Instance.KeyReader);
        }

        /// <summary>
        /// A null reader sets only the description and returns before the dispatcher, so rows from
        /// an earlier read stay in the list. Otherwise the rows are rebuilt synchronously on the UI
        /// thread, which WPF requires for a bound ObservableCollection.
        /// </summary>
        public static void GetKeyInfo(bool bSignFlag, KeyReaderBase keyReader, bool bConnect = false)
        {
            try
            {
                if (keyReader == null)
                {
                    deviceStatus.Description = "设备编号: " + "未检测到USBKey";
                    return;
                }

                // Invoke passes exceptions from the delegate back to this thread, so a failing
                // reader call or date parse lands in the outer catch, leaving the rows added up to
                // that point.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    deviceInfos.Clear();

                    deviceStatus.Description = "设备编号: " + keyReader.GetDeviceID();

                    DeviceInfo device = new DeviceInfo();
                    device.Field = "设备名称";
                    device.Value = keyReader.GetDeviceName();
                    deviceInfos.Add(device);

                    DeviceInfo device1 = new DeviceInfo();
                    device1.Field = "设备编号";
                    device1.Value = keyReader.GetDeviceID();
                    deviceInfos.Add(device1);

                    // Without a certificate list, only the name and ID rows appear, and both
                    // certificate status panels are hidden.
                    if (!KeyManager.Instance.IsCerList())
                    {
                        deviceStatus.CertificateTry = Visibility.Hidden;
                        deviceStatus.CertificateNormal = Visibility.Hidden;
                    }
                    else
                    {
                        DeviceInfo device5 = new DeviceInfo();
                        device5.Field = "证书序列号";
                        device5.Value = keyReader.GetCASerialNumber(bSignFlag);
                        deviceInfos.Add(device5);

                        DeviceInfo device2 = new DeviceInfo();
                        device2.Field = "证书名称";
                        device2.Value = keyReader.GetCAName(bSignFlag);
                        deviceInfos.Add(device2);

                        DeviceInfo device3 = new DeviceInfo();
                        device3.Field = "颁发者";
                        device3.Value = keyReader.GetIssuer(bSignFlag);
                        deviceInfos.Add(device3);

                        DeviceInfo device4 = new DeviceInfo();
                        device4.Field = "OID.2.5.4.1";
                        device4.Value = keyReader.GetRealName(bSignFlag);
                        deviceInfos.Add(device4);

                        DeviceInfo device11 = new DeviceInfo();
                        DeviceInfo device12 = new DeviceInfo();
                        DateTime st = Convert.ToDateTime(keyReader.GetStartTime(bSignFlag));
                        DateTime et = Convert.ToDateTime(keyReader.GetEndTime(bSignFlag));
                        // Formatting and parsing DateTime.Now again drops the fractional seconds,
                        // so the comparisons work in whole seconds.
                        DateTime dtNow = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                        bool isOutOfRange = false;
                        // Only two cases count as out of range: now is later than the end time, or
                        // the start time is later than the end time. For example, an end time one
                        // second before now gives red date rows and shows the Try panel instead of
                        // the Normal panel.
                        if (DateTime.Compare(dtNow, et) > 0)
                        {
                            isOutOfRange = true;
                        }
                        else if (DateTime.Compare(st, et) > 0)
                        {
                            isOutOfRange = true;
                        }
                        else
                        {
                            isOutOfRange = false;
                        }
                        if (!isOutOfRange)
                        {
                            device11.Field = "有效开始时间";
                            device11.Value = st.ToString();
                            device11.TextColor = Brushes.Black;
                            deviceInfos.Add(device11);

                            device12.Field = "有效结束时间";
                            device12.Value = et.ToString();
                            device12.TextColor = Brushes.Black;
                            deviceInfos.Add(device12);
                            deviceStatus.CertificateTry = Visibility.Hidden;
                            deviceStatus.CertificateNormal = Visibility.Visible;
                        }
                        else
                        {
                            device11.Field = "有效开始时间";
                            device11.Value = st.ToString();
                            device11.TextColor = Brushes.Red;
                            deviceInfos.Add(device11);

                            device12.Field = "有效结束时间";
                            device12.Value = et.ToString();
                            device12.TextColor = Brushes.Red;
                            deviceInfos.Add(device12);
                            deviceStatus.CertificateTry = Visibility.Visible;
                            deviceStatus.CertificateNormal = Visibility.Hidden;
                        }

                        DeviceInfo device6 = new DeviceInfo();
                        device6.Field = "证书O项";
                        device6.Value = keyReader.GetO(bSignFlag);
                        deviceInfos.Add(device6);

                        DeviceInfo device7 = new DeviceInfo();
                        device7.Field = "证书CN项";
                        device7.Value = keyReader.GetCN(bSignFlag);
                        deviceInfos.Add(device7);

                        DeviceInfo device8 = new DeviceInfo();
                        device8.Field = "证书OU项";
                        device8.Value = keyReader.GetOU(bSignFlag);
                        deviceInfos.Add(device8);

                        DeviceInfo device9 = new DeviceInfo();
                        device9.Field = "证书G项";
                        device9.Value = keyReader.GetG(bSignFlag);
                        deviceInfos.Add(device9);

                        DeviceInfo device10 = new DeviceInfo();
                        device10.Field = "证书L项";
                        device10.Value = keyReader.GetL(bSignFlag);
                        deviceInfos.Add(device10);

                        DeviceInfo device13 = new DeviceInfo();
                        device13.Field = "证书S项";
                        device13.Value = keyReader.GetS(bSignFlag);
                        deviceInfos.Add(device13);

                        DeviceInfo device14 = new DeviceInfo();
                        device14.Field = "证书C项";
                        device14.Value = keyReader.GetC(bSignFlag);
                        deviceInfos.Add(device14);

                        DeviceInfo device15 = new DeviceInfo();
                        device15.Field = "证书T项";
                        device15.Value = keyReader.GetT(bSignFlag);
                        deviceInfos.Add(device15);
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs its steps on the UI thread in this order: description, rows, seal canvas, then
        /// closing the device.
        /// </summary>
        private static void ClearKeyInfo()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    deviceStatus.Description = "设备编号: " + "未检测到USBKey";

                    deviceInfos.Clear();

                    ClearSealImg();

                    KeyManager.Instance.CloseDevice();
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes in the list views
        /// inside the tabs also arrive here. Reading tabControl.SelectedIndex and comparing it with
        /// the old index skips those events and reselection of the same tab.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                curSelTabIndex = tabControl.SelectedIndex;

                if (curSelTabIndex != oldSelTabIndex)
                {
                    oldSelTabIndex = curSelTabIndex;
                    RefreshTabImg(curSelTabIndex);
                    ReadKeyInfo();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the shown rows as one "Field: Value" line each, under a header naming the sign
        /// certificate on tab 0 and the encryption certificate otherwise.
        /// </summary>
        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string info = string.Empty;
                if (curSelTabIndex == 0)
                {
                    info += "<签名证书>\r\n";
                }
                else
                {
                    info += "<加密证书>\r\n";
                }
                foreach (DeviceInfo item in deviceInfos)
                {
                    info += item.Field + ": " + item.Value + "\r\n";
                }
                Clipboard.Clear();
                Clipboard.SetText(info);
                MessageBoxView.Show("提示", "复制成功。", null, false, "取消", "确定");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void btnSignRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshCert();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void btnEncryptRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshCert();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The work runs on a pool thread, so the callers' try blocks cover only scheduling. The
        /// order closes the device, sends NoticeCertificateRefresh(false), runs InitDevice, then
        /// sends NoticeCertificateRefresh(true).
        /// </summary>
        private void RefreshCert()
        {
            Task.Factory.StartNew(() =>
            {
                KeyManager.Instance.CloseDevice();

                MainViewModel.GetInstance().NoticeCertificateRefresh(false);
                MainViewModel.GetInstance().InitDevice();
                MainViewModel.GetInstance().NoticeCertificateRefresh(true);
            });
        }
    }
}
