/*
 * Carries out the client's one-click repair steps: checking and ending processes, writing and
 * deleting registry values, adding trusted-site zone entries, clearing the SSL cache, starting
 * programs, freeing and deleting files, downloading an installer, turning off the proxy, and
 * clearing a TCP port. Callers share the single instance from GetInstance, which holds no state
 * beyond two constants. Each step catches the exceptions raised while it handles an entry and logs
 * them, and the list-based steps then carry on with the next entry. Registry targets arrive as
 * pipe-separated strings, and Hive resolves their first part to a root key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace ClientTool
{
    /// <summary>
    /// 一键修复的各项操作，失败时写日志
    /// </summary>
    internal class AutoFix
    {
        /// <summary>
        /// The one shared instance. The private constructor keeps other code from creating more.
        /// </summary>
        private static readonly AutoFix instance = new AutoFix();
        /// <summary>
        /// Per-user Internet settings key. It is the parent both of the proxy switch and of the
        /// ZoneMap trusted-site entries.
        /// </summary>
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        private AutoFix() { }

        public static AutoFix GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 进程是否在运行（按进程名）
        /// </summary>
        public bool GetProcessState(string name, string path, bool isConflict)
        {
            try
            {
                // Names are matched without their extension, so "app.exe" and "app" find the same
                // processes. path and isConflict only shape the log message.
                return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).Length > 0;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog((isConflict ? "获取冲突进程状态失败:" : "获取进程状态失败:") + name + " " + path, e);
                // A failed lookup is reported as not running.
                return false;
            }
        }

        /// <summary>
        /// 浏览器设置项与修复注册表项同为 hive|key|value|应有的值
        /// </summary>
        public void FixBrowser(List<SoftwareInfo> infos)
        {
            FixRegist(infos);
        }

        /// <summary>
        /// 把注册表值写为 regeditPath 中应有的值（数字写为 DWORD）
        /// </summary>
        public void FixRegist(List<SoftwareInfo> infos)
        {
            foreach (SoftwareInfo info in infos)
            {
                try
                {
                    // Example: "HKEY_CURRENT_USER|Software\A|Flag|1" splits into hive, subkey,
                    // value name and data. An entry with fewer than four parts throws
                    // IndexOutOfRangeException, which is logged, and that entry is skipped.
                    string[] parts = info.regeditPath.Split('|');
                    // CreateSubKey opens the key for writing and creates it if it is missing.
                    using (RegistryKey key = Hive(parts[0]).CreateSubKey(parts[1]))
                    {
                        int number;
                        // Data that parses as an int, such as "1" or "-1", is stored as a DWORD.
                        // Anything else, such as "abc", is stored as a string.
                        if (int.TryParse(parts[3], out number))
                        {
                            key.SetValue(parts[2], number, RegistryValueKind.DWord);
                        }
                        else
                        {
                            key.SetValue(parts[2], parts[3]);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("修复注册表失败:" + info.name + " " + info.regeditPath, e);
                }
            }
        }

        /// <summary>
        /// 把IP（段）加入可信站点
        /// </summary>
        public void FixIPTrustedSites(string range, string ip)
        {
            SetTrustedSite(@"Ranges\" + range, ip);
        }

        /// <summary>
        /// 把域名（子域）加入可信站点
        /// </summary>
        public void FixHTTPTrustedSites(string domain, string sub)
        {
            SetTrustedSite(@"Domains\" + domain + @"\" + sub, null);
        }

        private void SetTrustedSite(string subKey, string range)
        {
            try
            {
                // The entry is created under HKEY_CURRENT_USER, so it applies to the current user
                // only.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings + @"\ZoneMap\" + subKey))
                {
                    if (range != null)
                    {
                        key.SetValue(":Range", range);
                    }
                    // 所有协议，区域2：可信站点
                    key.SetValue("*", 2, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("添加可信站点失败:" + subKey, e);
            }
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the Win32 error after a false return.
        /// </summary>
        [DllImport("schannel.dll", EntryPoint = "SslEmptyCacheW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SslEmptyCache(string targetName, uint flags);

        /// <summary>
        /// 清除SSL证书缓存
        /// </summary>
        public bool SslEmptyCacheW()
        {
            try
            {
                // A missing DLL or entry point surfaces as an exception here and is logged as a
                // failure.
                return SslEmptyCache(null, 0);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("清除证书缓存失败", e);
                return false;
            }
        }

        /// <summary>
        /// 按程序名结束进程
        /// </summary>
        public void StopProcess(List<string> names)
        {
            foreach (string name in names)
            {
                try
                {
                    // Every process with that base name is killed, and each is given up to 5000 ms
                    // to exit. If one Kill throws, the remaining processes of that name are
                    // skipped by the catch.
                    foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)))
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("结束进程失败:" + name, e);
                }
            }
        }

        public void StartProgram(List<string> paths)
        {
            Start(paths, false);
        }

        public void StartProgramWait(List<string> paths)
        {
            Start(paths, true);
        }

        /// <summary>
        /// With wait set, each program must exit before the next one starts. Process.Start can
        /// return null when no new process is created, so only a real process is waited on.
        /// </summary>
        private void Start(List<string> paths, bool wait)
        {
            foreach (string path in paths)
            {
                try
                {
                    Process process = Process.Start(path);
                    if (wait && process != null)
                    {
                        // This has no timeout, so a program that never exits blocks this thread.
                        process.WaitForExit();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("启动程序失败:" + path, e);
                }
            }
        }

        /// <summary>
        /// 释放文件：去掉只读属性，killProcess 时结束以它运行的程序
        /// </summary>
        public void FreeFile(List<string> paths, bool killProcess)
        {
            // Null or empty entries are skipped.
            foreach (string path in paths.Where(p => !string.IsNullOrEmpty(p)))
            {
                try
                {
                    // Only .exe paths are ended, and the match is by base name, so a process with
                    // that name is ended wherever it was started from.
                    if (killProcess && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        StopProcess(new List<string> { path });
                    }
                    if (File.Exists(path))
                    {
                        // Normal clears read-only and every other attribute, so a later delete or
                        // overwrite is not refused.
                        File.SetAttributes(path, FileAttributes.Normal);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("释放文件失败:" + path, e);
                }
            }
        }

        public void DeleteFile(List<string> paths, bool killProcess)
        {
            // Attributes are reset first because File.Delete fails on a read-only file.
            FreeFile(paths, killProcess);
            foreach (string path in paths.Where(p => !string.IsNullOrEmpty(p)))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("删除文件失败:" + path, e);
                }
            }
        }

        public void DownloadSetup(Downloader.DownloadPackage package)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The download is synchronous and blocks until the file is saved. A relative
                    // FileName resolves against the current directory.
                    client.DownloadFile(package.Address, package.FileName);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("下载安装包失败:" + package.Address, e);
            }
        }

        /// <summary>
        /// 关闭IE代理
        /// </summary>
        public void CloseProxy()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
                {
                    // Only ProxyEnable is cleared, and the proxy server setting is left in place.
                    key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("关闭代理失败", e);
            }
        }

        /// <summary>
        /// 删除注册表项及其子项，路径为 hive|key|
        /// </summary>
        public void DeleteRegistTree(List<string> paths)
        {
            foreach (string path in paths)
            {
                try
                {
                    string[] parts = path.Split('|');
                    // With false, a missing key is a no-op rather than an error. An entry without
                    // '|' throws IndexOutOfRangeException, which is logged.
                    Hive(parts[0]).DeleteSubKeyTree(parts[1], false);
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("删除注册表失败:" + path, e);
                }
            }
        }

        /// <summary>
        /// 结束占用TCP端口的进程
        /// </summary>
        public void PidKill(int port)
        {
            // netstat runs once, and each listed PID is killed without waiting for it to exit.
            foreach (int pid in PortPids(port))
            {
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("结束占用端口" + port + "的进程失败:" + pid, e);
                }
            }
        }

        /// <summary>
        /// 等到占用TCP端口的进程不多于 n 个，最多一分钟
        /// </summary>
        public void PidWait(int port, int n)
        {
            // The count is checked before each one-second sleep, so there are at most 61 checks.
            // Example: with n = 0 the method returns as soon as no process holds the port.
            for (int i = 0; PortPids(port).Count > n; i++)
            {
                if (i == 60)
                {
                    LogHelper.WriteErrorLog("等待端口" + port + "超时");
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        private static List<int> PortPids(int port)
        {
            List<int> pids = new List<int>();
            try
            {
                // Output is redirected and read to the end before parsing, and no console window
                // is shown.
                ProcessStartInfo startInfo = new ProcessStartInfo("netstat", "-ano") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (Process process = Process.Start(startInfo))
                {
                    foreach (string line in process.StandardOutput.ReadToEnd().Split('\n'))
                    {
                        // TCP  本地地址  外部地址  状态  PID
                        string[] cols = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        int pid;
                        if (cols.Length == 5 && cols[0] == "TCP" && cols[1].EndsWith(":" + port) && int.TryParse(cols[4], out pid) && pid > 0 && !pids.Contains(pid))
                        {
                            pids.Add(pid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("查询端口占用失败:" + port, e);
            }
            // When netstat cannot run, the list is empty, and PidWait reads that as the port being
            // free.
            return pids;
        }

        /// <summary>
        /// Only full root-key names are mapped. Short forms such as HKCU throw, and the callers log
        /// the exception.
        /// </summary>
        private static RegistryKey Hive(string name)
        {
            switch (name)
            {
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKEY_USERS":
                    return Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Registry.CurrentConfig;
                default:
                    throw new ArgumentException("未知的注册表根键:" + name);
            }
        }
    }
}
