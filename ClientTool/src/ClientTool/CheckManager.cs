/*
 * Runs a client environment check and then drives its repair. Entries loaded through DateManager
 * are checked against files, MD5 hashes, file versions, registry values and running processes; the
 * entries come from a chosen project plus a shared conflict list, or from the browser settings.
 * Each check returns an updated SoftwareInfo whose sameFlage and wrongInfo record the outcome.
 * Failures are grouped by kind into summary lines for the caller, and into detail text that
 * GetSoftwareInfoDetails later splits back into single entries. The same pass fills the path and
 * process lists that AutoFixStep1 and AutoFixStep2 hand to AutoFix, so a check must run before the
 * repair steps. One shared instance holds all this state, and a mutex-guarded flag reports whether
 * a check, a repair or neither is in progress.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;

namespace ClientTool
{
    /// <summary>
    /// 校验操作总类
    /// </summary>
    internal class CheckManager
    {
        /// <summary>
        /// The single shared instance, created lazily by GetInstance. All the lists and maps below
        /// live on it, so the results of one check stay visible to later detail and repair calls
        /// until the next check clears them.
        /// </summary>
        private static CheckManager instance = null;
        /// <summary>
        /// 互斥量，防止多线程冲突
        /// </summary>
        static readonly Object obj = new Object();
        //指定锁对象
        static Mutex mutex = new Mutex();
        //设置互斥量获取操作用于获取或设置运行检测信息时的状态，1：运行中，2：修复中，3：完成
        private int checkStateFlag = 3;
        //错误详情字符串
        private Dictionary<string, string> mapFileErrorInfo = new Dictionary<string, string>();
        /// <summary>
        /// Registry failure text, keyed by bucket: "空" for missing values, "错" for wrong values and
        /// "注册表冲突" for matched conflict entries. Each value is a run of segments, and each segment
        /// starts with "问题项: ".
        /// </summary>
        private Dictionary<string, string> mapRegeditErrorInfo = new Dictionary<string, string>();
        private Dictionary<string, string> mapBrowserErrorInfo = new Dictionary<string, string>();
        //列出四个必须要修复的地址
        private List<string> listFreeFliePath = new List<string>();
        /// <summary>
        /// Expanded paths of conflict files found with the listed hash. CheckSoftwareInfo fills
        /// this list and AutoFixStep2 reorders it and deletes the files.
        /// </summary>
        private List<string> listConflictFliePath = new List<string>();
        /// <summary>
        /// Registry paths of conflict entries found present with the listed value.
        /// </summary>
        private List<string> listConflictRegistPath = new List<string>();
        /// <summary>
        /// Browser entries that failed CheckBrowserInfo. AutoFixStep1 passes them to
        /// AutoFix.FixBrowser, so CheckBrowserInfo must run first for the browser repair to act on
        /// anything.
        /// </summary>
        private List<SoftwareInfo> listBrowserError = new List<SoftwareInfo>();
        /// <summary>
        /// File paths of checked entries whose process was not running. AutoFixStep1 passes them to
        /// AutoFix.StartProgram.
        /// </summary>
        private List<string> listNoStartError = new List<string>();
        /// <summary>
        /// Names of conflict entries whose process was found running.
        /// </summary>
        private List<string> listStopError = new List<string>();
        //系统版本，根目录，浏览器版本，系统32位64位
        public SystemInfo systemInfo;
        //需要修复的注册表
        public List<SoftwareInfo> listNeedFixRegist = new List<SoftwareInfo>();
        /// <summary>
        /// Keeps this default text until CheckSoftwareInfo stores the chosen project name.
        /// </summary>
        public string UsedProject = "暂无项目被使用，可输入";

        /// <summary>
        /// 获取实例的入口函数，提供静态实例
        /// </summary>
        /// <returns>操作类的实例</returns>
        private CheckManager() { }
        /// <summary>
        /// Double-checked locking. The outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from each creating their own instance.
        /// </summary>
        public static CheckManager GetInstance()
        {
            if (instance == null)
            {
                //使用Lock保证线程安全
                lock (obj)
                {
                    if (instance == null)
                    {
                        instance = new CheckManager();
                    }
                }
            }
            return instance;
        }
        /// <summary>
        /// 安全设置检查状态
        /// </summary>
        /// <param name="iFlag">RUNNING = 1,REPAIR = 2,FINISHED = 3</param>
        public void SetCheckStateFlag(int iFlag)
        {
            // The static mutex serialises reads and writes of the flag across threads. WaitOne and
            // ReleaseMutex must pair on the same thread, because a Mutex is owned by the thread
            // that acquired it.
            mutex.WaitOne();
            checkStateFlag = iFlag;
            mutex.ReleaseMutex();
        }
        /// <summary>
        /// 安全获取检查状态
        /// </summary>
        /// <returns></returns>
        public int GetCheckStateFlag()
        {
            mutex.WaitOne();
            int result = checkStateFlag;
            mutex.ReleaseMutex();
            return result;
        }
        /// <summary>
        /// 返回系统版本信息
        /// </summary>
        /// <returns>系统版本信息</returns>
        public SystemInfo CheckSystemInfo()
        {
            //系统版本信息
            string WMIinfo = "";
            // Queries WMI for the operating system and uses only the first object returned.
            // Caption is followed directly by OSArchitecture, with no separator between them. If
            // WMI returns nothing, systemVersion is stored as an empty string.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
            {
                foreach (ManagementObject info in searcher.Get())
                {
                    WMIinfo = info["Caption"].ToString();
                    WMIinfo += info["OSArchitecture"].ToString();
                    LogHelper.WriteLog("获取系统版本信息:" + WMIinfo);
                    break;
                }
            }
            systemInfo.systemVersion = WMIinfo;
            //获取系统32位64位信息
            if (Environment.Is64BitOperatingSystem)
            {
                // bitsInfo comes from the bitness of the operating system, not from whether this
                // process itself runs as 64-bit.
                systemInfo.bitsInfo = "64";
                LogHelper.WriteLog("系统为:64位");
            }
            else
            {
                systemInfo.bitsInfo = "32";
                LogHelper.WriteLog("系统为:32位");
            }

            // regeditPath uses the root|subkey|valueName form that GetSIByRegedit splits on '|'.
            // The empty value asks GetSIByRegedit to store the raw registry text, so otheInfo ends
            // up as the browser's Version string, or as empty when the key or value is absent.
            SoftwareInfo softwareInfo = new SoftwareInfo
            {
                regeditPath = @"HKEY_LOCAL_MACHINE|SOFTWARE\WOW6432Node\Microsoft\Internet Explorer|Version",
                value = "",
            };
            softwareInfo = GetSIByRegedit(softwareInfo);
            systemInfo.otheInfo = softwareInfo.value;
            return systemInfo;
        }
        /// <summary>
        /// 针对浏览器进行校检
        /// </summary>
        /// <returns></returns>
        public List<string> CheckBrowserInfo()
        {
            // Clears the previous browser failures so that AutoFixStep1 only repairs the results
            // of this run.
            listBrowserError.Clear();
            DateManager dm = new DateManager();
            List<string> result = new List<string>();
            // Loads the entries grouped under the browser settings name. Each entry is expected to
            // carry a four-part regeditPath for CheckRegeditValue.
            List<SoftwareInfo> getInfos = dm.GetSoftwareInfos("浏览器设置");
            if (getInfos.Count == 0)
            {
                // With no entries, the method returns one message and leaves the state flag as it
                // was.
                LogHelper.WriteLog("未能找到浏览器相关json信息");
                result.Add("未能找到浏览器相关信息，请联系管理员");
                return result;
            }
            for (int i = 0; i < getInfos.Count; ++i)
            {
                // fix is false here, so a missing key or value marks the entry as failed instead
                // of queuing it in listNeedFixRegist.
                getInfos[i] = CheckRegeditValue(getInfos[i]);
            }

            foreach (SoftwareInfo getInfo in getInfos)
            {
                if (getInfo.sameFlage == false)
                {
                    LogHelper.WriteLog("问题项: " + getInfo.name + "原因:" + getInfo.wrongInfo + "地址:" + getInfo.name);
                    listBrowserError.Add(getInfo);
                    // Each failed entry adds one line for the caller. Its details are kept only in
                    // listBrowserError.
                    result.Add("IE浏览器未启用:" + getInfo.name);
                }
            }
            // Marks the check as finished (3).
            SetCheckStateFlag(3);
            return result;
        }
        /// <summary>
        /// 自动开始修复
        /// </summary>
        public void AutoFixStep1()
        {
            // Sets the repairing state (2). This step never sets it back; AutoFixStep2 does that
            // when it finishes, so both steps are expected to run in order.
            SetCheckStateFlag(2);
            AutoFix autoFix = AutoFix.GetInstance();
            // Uses the failures recorded by the latest CheckBrowserInfo call.
            autoFix.FixBrowser(listBrowserError);
            // Registers a fixed set of trusted-site entries through AutoFix, each as a range name
            // with an address or host pattern. The values are constants and do not depend on the
            // check results.
            autoFix.FixIPTrustedSites("Range1", "10.159.128.2");
            autoFix.FixIPTrustedSites("Range2", "203.0.113.10");
            autoFix.FixIPTrustedSites("Range3", "203.0.113.*");
            autoFix.FixIPTrustedSites("Range4", "203.0.113.*");
            autoFix.FixIPTrustedSites("Range6", "203.0.113.11");
            autoFix.FixIPTrustedSites("Range7", "203.0.113.12");
            autoFix.FixIPTrustedSites("Range8", "203.0.113.13");
            autoFix.FixIPTrustedSites("Range9", "203.0.113.14");
            autoFix.FixIPTrustedSites("Range10", "203.0.113.15");
            autoFix.FixIPTrustedSites("Range11", "svc1.ca-portal.example");
            autoFix.FixIPTrustedSites("Range12", "203.0.113.16");
            autoFix.FixIPTrustedSites("Range13", "203.0.113.15");
            autoFix.FixIPTrustedSites("Range14", "192.168.11.6");
            autoFix.FixIPTrustedSites("Range15", "192.168.11.8");
            autoFix.FixIPTrustedSites("Range16", "svc2.ca-portal.example");
            autoFix.FixIPTrustedSites("Range17", "online.ca-portal.example");
            autoFix.FixIPTrustedSites("Range18", "svc3.ca-portal.example");
            autoFix.FixIPTrustedSites("Range19", "svc4.ca-portal.example");
            autoFix.FixIPTrustedSites("Range20", "svc5.ca-portal.example");
            autoFix.FixIPTrustedSites("Range21", "www.seal-vendor.example");
            autoFix.FixIPTrustedSites("Range22", "auth.seal-vendor.example");
            autoFix.FixIPTrustedSites("Range404", "127.0.0.1");

            // A second fixed set, passed as pairs of a domain pattern and a second string. These
            // too are independent of the check results.
            autoFix.FixHTTPTrustedSites("*.region1.carrier.example", "*");
            autoFix.FixHTTPTrustedSites("*.hq.carrier.example", "*");
            autoFix.FixHTTPTrustedSites("*.region2.carrier.example", "*");
            autoFix.FixHTTPTrustedSites("10.154.*.*", "*");
            autoFix.FixHTTPTrustedSites("tender-platform.example", "*");
            autoFix.FixHTTPTrustedSites("doc-platform.example", "*");
            autoFix.FixHTTPTrustedSites("province-gov.example", "*");
            autoFix.FixHTTPTrustedSites("province-gov.example", "esign-vendor.example");
            autoFix.FixHTTPTrustedSites("trading-center.example", "*");
            autoFix.FixHTTPTrustedSites("trading-center.example", "www");
            // 清除证书缓存
            if (autoFix.SslEmptyCacheW() == false)
            {
                // A failed cache clear is only logged, and the repair continues.
                LogHelper.WriteLog("清除证书缓存失败。");
            }

            //关掉正在运行的程序
            List<String> listProcess = new List<string>();
            // Process image names handed to AutoFix.StopProcess. This list is fixed and separate
            // from listStopError.
            listProcess.Add("aipservmon2.exe");
            listProcess.Add("aipservmon.exe");
            listProcess.Add("iTrus.exe");
            listProcess.Add("iTrus.exe");
            listProcess.Add("meldatopkideamon.exe");
            listProcess.Add("meldatopki.exe");
            // Stopping happens before the programs collected in listNoStartError by the last
            // CheckSoftwareInfo are started.
            autoFix.StopProcess(listProcess);
            //开启未启动的服务
            autoFix.StartProgram(listNoStartError);
        }
        /// <summary>
        /// Second repair step. It releases the files recorded as failed, then deletes the conflict
        /// files, and finally marks the state as finished (3).
        /// </summary>
        public void AutoFixStep2()
        {
            AutoFix autoFix = AutoFix.GetInstance();
            LogHelper.WriteLog("开始释放");
            // listFreeFliePath holds the filePath of path entries that failed their version or MD5
            // check. It also holds the filePath of registry entries with a wrong, not missing,
            // value. CheckSoftwareInfo fills it.
            autoFix.FreeFile(listFreeFliePath, true);
            LogHelper.WriteLog("完成释放，开始删除");
            //先删除dll文件再删除exe文件
            List<String> listExe = new List<string>();
            List<String> listOther = new List<string>();
            // Splits the conflict paths so that every entry whose text contains ".exe" is deleted
            // before all other entries, with each group keeping its original order. For example
            // [a.dll, b.exe, c.dat] becomes [b.exe, a.dll, c.dat]. The test is a substring match,
            // so a path such as x.exe.bak also counts as an executable.
            foreach (var item in listConflictFliePath)
            {
                if (item.Contains(@".exe"))
                {
                    listExe.Add(item);
                }
                else
                {
                    listOther.Add(item);
                }
            }
            // The list is rebuilt in place, so the reordered sequence is what remains stored after
            // the deletion call.
            listConflictFliePath.Clear();
            foreach (var item in listExe)
            {
                listConflictFliePath.Add(item);
            }
            foreach (var item in listOther)
            {
                listConflictFliePath.Add(item);
            }

            autoFix.DeleteFile(listConflictFliePath, true);
            LogHelper.WriteLog("完成删除");
            SetCheckStateFlag(3);
        }
        public void AutoFixStart()
        {
        }
        /// <summary>
        /// 检查是否存在三级或支持修复的错误，true则存在，反之修复后不再显示修复按钮
        /// </summary>
        /// <returns></returns>
        public bool AutoFixType()
        {
            // Each KeyValuePair is turned into its "[key, value]" text, so the test reads both the
            // category name and the accumulated detail text. The method returns true at the first
            // category whose whole text lacks "进程未启动". A category holding one stopped process plus
            // some other failure therefore does not count on its own.
            foreach (var item in mapFileErrorInfo)
            {
                if (!item.ToString().Contains("进程未启动"))
                {
                    return true;
                }
            }
            // Any registry failure, whether missing, wrong or conflicting, counts as repairable.
            if (mapRegeditErrorInfo.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 校验方法，
        /// </summary>
        /// <param name="projectName">选择的项目名</param>
        /// <returns>错误信息</returns>
        public List<string> CheckSoftwareInfo(string projectName)
        {
            // Stores the project name before any early return, so UsedProject reflects the last
            // request even when no entries are found.
            UsedProject = projectName;
            IntPtr wow64DisableRedirection = IntPtr.Zero;
            // Turns off WOW64 file-system redirection for this thread, so a 32-bit process sees
            // system-folder paths at their native locations. Both return paths below revert it
            // with the saved value.
            Wow64DisableWow64FsRedirection(ref wow64DisableRedirection);
            // Running state (1). This method never sets another value, so the flag stays 1 until a
            // repair step or CheckBrowserInfo changes it.
            SetCheckStateFlag(1);
            LogHelper.WriteLog("开始获取软件及注册表信息,项目名：" + projectName);
            // Every result container for a project check is reset, so a new run never mixes with
            // the previous one. The browser containers are not touched here.
            mapFileErrorInfo.Clear();
            mapRegeditErrorInfo.Clear();
            listNeedFixRegist.Clear();
            listFreeFliePath.Clear();
            listConflictFliePath.Clear();
            listConflictRegistPath.Clear();
            listNoStartError.Clear();
            listStopError.Clear();
            DateManager dm = new DateManager();
            List<string> result = new List<string>();
            //统计路径错误数量
            Dictionary<string, int> statisticsFileErrorCount = new Dictionary<string, int>();
            //统计冲突错误数量
            Dictionary<string, int> statisticsRegistErrorCount = new Dictionary<string, int>();
            // getConInfos refers to the list that dm.conflictInfo returns, and the loop below
            // stores the updated entries into that list.
            List<SoftwareInfo> getInfos = dm.GetSoftwareInfos(projectName);
            List<SoftwareInfo> getConInfos = dm.conflictInfo;
            // An empty project list ends the check with one message. Redirection must be reverted
            // before returning.
            if (getInfos.Count == 0)
            {
                LogHelper.WriteLog("未能找到相关json信息");
                result.Add("未能找到相关信息，请联系管理员");
                Wow64RevertWow64FsRedirection(wow64DisableRedirection);
                return result;
            }

            SoftwareInfo info;

            //检查是否存在并和md5值对比
            for (int i = 0; i < getInfos.Count; ++i)
            {
                // Dispatches on entry type. Plain paths check the version and MD5 of filePath.
                // "仅验证注册表" only needs the value to exist in the 64-bit view. "修复注册表" compares
                // against the expected value and queues missing ones in listNeedFixRegist.
                // "注册表+路径" appends filePath to a registry value before checking the file. "纯注册表"
                // and any other type stay unchecked and keep whatever sameFlage they were loaded
                // with.
                if (getInfos[i].type == "纯路径")
                {
                    info = getInfos[i];
                    // FilePathInfo works on value, so the raw filePath is copied there first, and
                    // the expanded path ends up in value.
                    info.value = info.filePath;
                    getInfos[i] = info;
                    getInfos[i] = GetSIByPath(getInfos[i]);
                }
                else if (getInfos[i].type == "纯注册表")
                {
                }
                else if (getInfos[i].type == "仅验证注册表")
                {
                    getInfos[i] = CheckRegedit(getInfos[i]);
                }
                else if (getInfos[i].type == "修复注册表")
                {
                    getInfos[i] = CheckRegeditValue(getInfos[i], true);
                }
                else if (getInfos[i].type == "注册表+路径")
                {
                    getInfos[i] = GetSIByPathAddRegedit(getInfos[i]);
                }

                //检查进程是否开启
                if (getInfos[i].checkProcess)
                {
                    // Runs for any entry type with checkProcess set. A process that is not running
                    // adds to wrongInfo, forces a failure and records filePath for AutoFixStep1 to
                    // start. This happens even if the file checks above passed.
                    if (AutoFix.GetInstance().GetProcessState(getInfos[i].name, getInfos[i].filePath, false) == false)
                    {
                        var tempInfo = getInfos[i];
                        tempInfo.wrongInfo += "进程未启动。";
                        tempInfo.sameFlage = false;
                        getInfos[i] = tempInfo;
                        listNoStartError.Add(tempInfo.filePath);
                    }
                }
            }

            //再从冲突处抓取数据判断是否需要停止程序
            for (int i = 0; i < getConInfos.Count; ++i)
            {
                // Conflict entries invert the meaning: a plain path fails, that is, counts as a
                // conflict, when the file is present with the listed hash (see GetConSIByPath).
                if (getConInfos[i].type == "纯路径")
                {
                    info = getConInfos[i];
                    info.value = info.filePath;
                    getConInfos[i] = info;
                    getConInfos[i] = GetConSIByPath(getConInfos[i]);
                }
                else if (getConInfos[i].type == "仅验证注册表")
                {
                    // The registry result is flipped. A value that is missing or differs means no
                    // conflict, while a value equal to the expected one becomes "存在冲突". wrongInfo
                    // is overwritten in both cases.
                    getConInfos[i] = CheckRegeditValue(getConInfos[i]);
                    var tempInfo = getConInfos[i];
                    if (!getConInfos[i].sameFlage)
                    {
                        tempInfo.wrongInfo = "";
                        tempInfo.sameFlage = true;
                        getConInfos[i] = tempInfo;
                    }
                    else
                    {
                        tempInfo.wrongInfo = "存在冲突";
                        tempInfo.sameFlage = false;
                        getConInfos[i] = tempInfo;
                    }
                }

                //检查进程是否开启
                if (getConInfos[i].checkProcess)
                {
                    // Here the third argument is true and a running process is the failure. The
                    // entry is marked and its name is added to listStopError.
                    if (AutoFix.GetInstance().GetProcessState(getConInfos[i].name, getConInfos[i].filePath, true) == true)
                    {
                        var tempInfo = getConInfos[i];
                        tempInfo.wrongInfo += "冲突项正在运行";
                        tempInfo.sameFlage = false;
                        getConInfos[i] = tempInfo;
                        listStopError.Add(tempInfo.name);
                    }
                }

            }

            //汇总结果,修改后再判断是否存在冲突，统计各种错误的数量
            foreach (SoftwareInfo item in getInfos)
            {
                // Grouping pass. Plain-path failures are bucketed by their checkType: each one
                // counts in statisticsFileErrorCount and appends one "问题项: " segment to
                // mapFileErrorInfo. Every other failed type is treated as a registry failure.
                if (item.sameFlage == false)
                {
                    if (item.type == "纯路径")
                    {
                        LogHelper.WriteLog("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType);
                        // The first failure of a category creates both the count and the text;
                        // later failures add 1 and append. For example, two failures of category X
                        // give a count of 2 and a text holding two segments.
                        if (statisticsFileErrorCount.ContainsKey(item.checkType))
                        {
                            statisticsFileErrorCount[item.checkType] += 1;
                            mapFileErrorInfo[item.checkType] = mapFileErrorInfo[item.checkType] + ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType);
                        }
                        else
                        {
                            statisticsFileErrorCount.Add(item.checkType, 1);
                            mapFileErrorInfo.Add(item.checkType, ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType));
                        }
                        // filePath, not the expanded value, is what AutoFixStep2 will release.
                        listFreeFliePath.Add(item.filePath);
                    }
                    else
                    {
                        LogHelper.WriteLog("问题项:" + item.name + "原因:" + item.wrongInfo + "地址:" + item.name + "类型:" + item.checkType);
                        // Any wrongInfo containing "空", such as "注册表查询为空", lands in the missing
                        // bucket. Everything else, including a bare "进程未启动。", counts as a wrong
                        // value, and its filePath is also queued for release.
                        if (item.wrongInfo.Contains("空"))
                        {
                            if (statisticsRegistErrorCount.ContainsKey("空"))
                            {
                                statisticsRegistErrorCount["空"] += 1;
                                mapRegeditErrorInfo["空"] = mapRegeditErrorInfo["空"] + ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType);
                            }
                            else
                            {
                                statisticsRegistErrorCount.Add("空", 1);
                                mapRegeditErrorInfo.Add("空", ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType));
                            }
                        }
                        else
                        {
                            if (statisticsRegistErrorCount.ContainsKey("错"))
                            {
                                statisticsRegistErrorCount["错"] += 1;
                                mapRegeditErrorInfo["错"] = mapRegeditErrorInfo["错"] + ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType);
                            }
                            else
                            {
                                statisticsRegistErrorCount.Add("错", 1);
                                mapRegeditErrorInfo.Add("错", ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType));
                            }
                            listFreeFliePath.Add(item.filePath);
                        }

                    }
                }
            }

            foreach (var item in getConInfos)
            {
                if (item.sameFlage == false)
                {
                    // Conflict grouping. A plain path goes into the "文件冲突" file category, and its
                    // expanded value, not filePath, is queued for deletion. Any other failed
                    // conflict is a registry conflict, and its regeditPath is recorded.
                    if (item.type == "纯路径")
                    {
                        LogHelper.WriteLog("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:文件冲突");
                        listConflictFliePath.Add(item.value);
                        if (statisticsFileErrorCount.ContainsKey("文件冲突"))
                        {
                            statisticsFileErrorCount["文件冲突"] += 1;
                            mapFileErrorInfo["文件冲突"] = mapFileErrorInfo["文件冲突"] + ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:文件冲突");
                        }
                        else
                        {
                            statisticsFileErrorCount.Add("文件冲突", 1);
                            mapFileErrorInfo.Add("文件冲突", ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:文件冲突"));
                        }
                    }
                    else
                    {
                        LogHelper.WriteLog("问题项:" + item.name + "原因:" + item.wrongInfo + "地址:" + item.name + "类型:注册表冲突");
                        listConflictRegistPath.Add(item.regeditPath);
                        if (statisticsRegistErrorCount.ContainsKey("注册表冲突"))
                        {
                            statisticsRegistErrorCount["注册表冲突"] += 1;
                            mapRegeditErrorInfo["注册表冲突"] = mapRegeditErrorInfo["注册表冲突"] + ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType);
                        }
                        else
                        {
                            statisticsRegistErrorCount.Add("注册表冲突", 1);
                            mapRegeditErrorInfo.Add("注册表冲突", ("问题项: " + item.name + "原因:" + item.wrongInfo + "地址:" + item.value + "类型:" + item.checkType));
                        }
                    }
                }
            }

            // One summary line per file category. For example, three entries in category X produce
            // "问题项: X原因:存在3条异常地址". The category key in each line is what GetSoftwareInfoDetails
            // expects back.
            foreach (KeyValuePair<string, int> keyValue in statisticsFileErrorCount)
            {
                string info1 = "存在" + keyValue.Value.ToString() + "条";
                result.Add("问题项: " + keyValue.Key + "原因:" + info1 + "异常地址");
            }
            // Registry buckets are renamed for display: "空" becomes 注册表缺失 and "错" becomes 注册表错误.
            // GetSoftwareInfoDetails maps those names back to the buckets.
            foreach (KeyValuePair<string, int> keyValue in statisticsRegistErrorCount)
            {
                if (keyValue.Key == "空")
                {
                    string info1 = "存在" + keyValue.Value.ToString() + "条";
                    result.Add("问题项: 注册表缺失原因:" + info1 + "异常地址");
                }
                else if (keyValue.Key == "错")
                {
                    string info1 = "存在" + keyValue.Value.ToString() + "条";
                    result.Add("问题项: 注册表错误原因:" + info1 + "异常地址");
                }
                else if (keyValue.Key == "注册表冲突")
                {
                    string info1 = "存在" + keyValue.Value.ToString() + "条";
                    result.Add("问题项: 注册表冲突原因:" + info1 + "异常地址");
                }
            }

            // Restores redirection on the normal path as well.
            Wow64RevertWow64FsRedirection(wow64DisableRedirection);
            return result;
        }
        /// <summary>
        /// 返回所有错误信息
        /// </summary>
        /// <returns></returns>
        public string GetAllErrorInfo()
        {
            // Joins only the file-category entries, with commas between them. KeyValuePair's
            // ToString renders each element as "[key, value]". Registry failure text is not
            // included.
            return String.Join(",", mapFileErrorInfo.ToArray());
        }
        /// <summary>
        /// 传入一个类型返回结果
        /// </summary>
        /// <param name="strKey">键值</param>
        /// <returns></returns>
        public List<string> GetSoftwareInfoDetails(string strKey)
        {
            List<string> result = new List<string>();
            // strKey is a category name taken from the summary lines. File categories are tried
            // first, then the three registry display names. The registry branches index the map
            // directly, so strKey must name a bucket the last check filled, or the lookup throws
            // KeyNotFoundException.
            if (mapFileErrorInfo.ContainsKey(strKey))
            {
                // The stored text starts with the separator, so the first piece is empty and
                // skipped. For example, "问题项: A原因:x问题项: B原因:y" yields ["A原因:x", "B原因:y"]. The
                // pattern contains no regex metacharacters, so it splits literally.
                string[] infos = Regex.Split(mapFileErrorInfo[strKey], "问题项: ");
                foreach (string info in infos)
                {
                    if (info == "")
                    {
                        continue;
                    }
                    result.Add(info);
                }
            }
            else if (strKey == "注册表缺失")
            {
                string[] infos = Regex.Split(mapRegeditErrorInfo["空"], "问题项: ");
                foreach (string info in infos)
                {
                    if (info == "")
                    {
                        continue;
                    }
                    result.Add(info);
                }
            }
            else if (strKey == "注册表错误")
            {
                string[] infos = Regex.Split(mapRegeditErrorInfo["错"], "问题项: ");
                foreach (string info in infos)
                {
                    if (info == "")
                    {
                        continue;
                    }
                    result.Add(info);
                }
            }
            else if (strKey == "注册表冲突")
            {
                string[] infos = Regex.Split(mapRegeditErrorInfo["注册表冲突"], "问题项: ");
                foreach (string info in infos)
                {
                    if (info == "")
                    {
                        continue;
                    }
                    result.Add(info);
                }
            }
            return result;
        }
        /// <summary>
        /// Splits the same way as GetSoftwareInfoDetails, but over mapBrowserErrorInfo. An absent
        /// key gives an empty list.
        /// </summary>
        public List<string> GetBrowserInfoDetails(string strKey)
        {
            List<string> result = new List<string>();
            if (mapBrowserErrorInfo.ContainsKey(strKey))
            {
                string[] infos = Regex.Split(mapBrowserErrorInfo[strKey], "问题项: ");
                foreach (string info in infos)
                {
                    if (info == "")
                    {
                        continue;
                    }
                    result.Add(info);
                }
            }
            return result;
        }
        /// <summary>
        /// Path check for project entries; FilePathInfo does the work.
        /// </summary>
        private SoftwareInfo GetSIByPath(SoftwareInfo info)
        {
            info = FilePathInfo(info);
            return info;
        }
        /// <summary>
        /// Conflict variant of the path check. Placeholder expansion matches FilePathInfo, but the
        /// result is inverted, because finding the listed file is the failure.
        /// </summary>
        private SoftwareInfo GetConSIByPath(SoftwareInfo info)
        {
            FileInfo tempFileInfo = null;
            // {userappdata} and {app} are replaced with fixed folders. %USERPROFILE% becomes the
            // current profile, and {AppData} becomes the current user's roaming application data
            // folder.
            info.value = info.value.Replace(@"{userappdata}", @"C:\Users\Administrator\AppData\Roaming");
            info.value = info.value.Replace(@"{app}", @"C:\Program Files (x86)");
            string fileName = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            info.value = info.value.Replace(@"%USERPROFILE%", fileName);
            if (info.value.Contains(@"{AppData}"))
            {
                string spetialPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                info.value = info.value.Replace(@"{AppData}", spetialPath);
            }
            try
            {
                tempFileInfo = new FileInfo(info.value);
                // If the file is not found under the x86 program folder, a second try swaps in the
                // native program folder, so both 32-bit and 64-bit installs are found. value keeps
                // the swapped path either way.
                if (tempFileInfo.Exists == false)
                {
                    info.value = info.value.Replace(@"Program Files (x86)", @"Program Files");
                    tempFileInfo = new FileInfo(info.value);
                }
            }
            catch (Exception e)
            {
                // An invalid path is only logged. tempFileInfo then stays null or holds the last
                // successful FileInfo, and the entry is judged by that.
                LogHelper.WriteLog("从本地路径验证文件是否存在失败:" + info.value, e);
            }
            // Outcomes: if the file is absent, there is no conflict. If the file is present but
            // its hash is unreadable, or the listed md5 is "null" or "NULL", it counts as a
            // conflict. Otherwise a case-insensitive hash match is a conflict, and a mismatch
            // means a different file that is allowed.
            if (tempFileInfo != null && tempFileInfo.Exists)
            {
                // The hash is computed on value, which may now hold the swapped native path.
                string md5Value = GetMD5HashFromFile(info.value);
                if (md5Value == "null" || info.md5 == "null" || info.md5 == "NULL")
                {
                    info.wrongInfo = "存在冲突";
                    info.sameFlage = false;
                }
                else
                {
                    md5Value = md5Value.ToUpper();
                    info.md5 = info.md5.ToUpper();
                    if (info.md5 == md5Value)
                    {
                        info.wrongInfo = "存在冲突";
                        info.sameFlage = false;
                    }
                    else
                    {
                        info.sameFlage = true;
                    }
                }
            }
            else
            {
                info.sameFlage = true;
            }
            return info;
        }
        /// <summary>
        /// Builds the path from a registry value plus the entry's filePath, then runs the normal
        /// file checks on it. For example, a value of C:\Tools\ and a filePath of app.exe give
        /// C:\Tools\app.exe. The incoming value also decides quote stripping inside GetSIByRegedit.
        /// </summary>
        private SoftwareInfo GetSIByPathAddRegedit(SoftwareInfo info)
        {
            SoftwareInfo tempInfo = GetSIByRegedit(info);
            tempInfo.value += info.filePath;
            tempInfo = FilePathInfo(tempInfo);
            return tempInfo;
        }
        /// <summary>
        /// Predefined Win32 root key handle values, passed to RegOpenKeyEx by Get64BitRegistryKey.
        /// </summary>
        static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)0x80000000;
        static UIntPtr HKEY_CURRENT_USER = (UIntPtr)0x80000001;
        static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002;
        static UIntPtr HKEY_USERS = (UIntPtr)0x80000003;
        static UIntPtr HKEY_CURRENT_CONFIG = (UIntPtr)0x80000005;
        /// <summary>
        /// Maps a root name to its handle. Any unrecognised name falls back to HKEY_CLASSES_ROOT
        /// rather than failing.
        /// </summary>
        private static UIntPtr TransferKeyName(string keyName)
        {
            switch (keyName)
            {
                case "HKEY_CLASSES_ROOT":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return HKEY_USERS;
                case "HKEY_CURRENT_CONFIG":
                    return HKEY_CURRENT_CONFIG;
                default:
                    return HKEY_CLASSES_ROOT;
            }
        }
        /// <summary>
        /// Native calls used to read the 64-bit registry view and to switch off file-system
        /// redirection from a 32-bit process.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "Wow64DisableWow64FsRedirection", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
        [DllImport("Kernel32.dll", EntryPoint = "Wow64RevertWow64FsRedirection", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
        [DllImport("Advapi32.dll", EntryPoint = "RegDisableReflectionKey", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int RegDisableReflectionKey(IntPtr hKey);
        [DllImport("Advapi32.dll", EntryPoint = "RegEnableReflectionKey", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int RegEnableReflectionKey(IntPtr hKey);
        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        static extern int RegCloseKey(IntPtr hKey);
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UInt32 RegOpenKeyEx(UIntPtr hKey, String lpSubKey, UInt32 ulOptions, int samDesired, out IntPtr phkResult);
        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true)]
        static extern Int32 RegQueryValueEx(IntPtr hKey, String lpValueName, int lpReserved, out uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);

        /// <summary>
        /// Reads one value through the native API with KEY_WOW64_64KEY, so a 32-bit process sees
        /// the 64-bit view instead of the WOW6432Node copy. It returns the trimmed value text, "默认"
        /// when the value reads as blank, "" when the key could not be opened, and null on any
        /// managed exception.
        /// </summary>
        public static string Get64BitRegistryKey(string parentKeyName, string subKeyName, string keyName)
        {
            int KEY_QUERY_VALUE = 0x0001;
            int KEY_WOW64_64KEY = 0x0100;
            int iSamDesired = KEY_WOW64_64KEY | KEY_QUERY_VALUE;//64位操作注册表的方式，官方说法会自动转向ACCESS_WOW64_64KEY

            try
            {
                var parentKey = TransferKeyName(parentKeyName);
                IntPtr childKey = IntPtr.Zero;

                // The buffer starts as 1024 spaces and capacity is passed as 1024, which gives
                // RegQueryValueEx room to write. A failed query leaves the spaces in place; they
                // trim to blank and give "默认".
                System.Text.StringBuilder strRegValue = new System.Text.StringBuilder("".PadLeft(1024));//1024-1的内存空间
                UInt32 capacity = 1024;//1024字节长度，用于接收注册表信息
                uint type = 0;// 1字符，2字符扩充
                IntPtr oldRedirection = IntPtr.Zero;
                // Redirection is disabled and reverted around the calls on this thread, and
                // reflection is turned off for the opened key during the read. The result rests
                // only on childKey and the buffer contents, not on the calls' return codes.
                Wow64DisableWow64FsRedirection(ref oldRedirection);
                RegOpenKeyEx(parentKey, subKeyName, 0, iSamDesired, out childKey);

                RegDisableReflectionKey(childKey);
                RegQueryValueEx(childKey, keyName, 0, out type, strRegValue, ref capacity);
                RegEnableReflectionKey(childKey);
                RegCloseKey(childKey);
                Wow64RevertWow64FsRedirection(oldRedirection);
                // A failed RegOpenKeyEx leaves childKey at zero; that is how an open failure shows
                // up here.
                if (childKey == IntPtr.Zero)
                {
                    return "";
                }

                if (strRegValue.ToString().Trim() != "")
                {
                    return strRegValue.ToString().Trim();
                }
                else
                {
                    return "默认";
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Existence check. regeditPath needs at least three '|' parts (root|subkey|valueName);
        /// fewer is reported as bad comparison data. Only a null or empty read fails, so a value
        /// read as "默认" passes.
        /// </summary>
        private SoftwareInfo CheckRegedit(SoftwareInfo info)
        {
            if (info.regeditPath.Split(new char[] { '|' }).Count() < 3)
            {
                info.wrongInfo = "注册表对比数据错误";
                info.sameFlage = false;
                return info;
            }
            string keyName = info.regeditPath.Split(new char[] { '|' })[0];
            string reValue = null;
            var data1 = info.regeditPath.Split(new char[] { '|' })[1];
            var data2 = info.regeditPath.Split(new char[] { '|' })[2];
            reValue = Get64BitRegistryKey(keyName, data1, data2);
            if (reValue == null || reValue == "")
            {
                info.wrongInfo = "注册表查询为空";
                info.sameFlage = false;
            }
            else
            {
                info.sameFlage = true;
            }
            return info;
        }
        /// <summary>
        /// 根据注册表信息判断是否相同
        /// </summary>
        /// <param name="info">对比数据信息</param>
        /// <param name="fix">进行检查时true不会查询key的存在性，进行修复将查询key的存在性</param>
        /// <returns></returns>
        private SoftwareInfo CheckRegeditValue(SoftwareInfo info, bool fix = false)
        {
            // Comparison check. regeditPath needs at least four '|' parts:
            // root|subkey|valueName|expected. The value is read through the managed registry API
            // in this process's default view, and its ToString text is compared exactly with the
            // expected part. For example, a DWORD 1 reads as "1" and matches an expected "1", but
            // not "0x1".
            if (info.regeditPath.Split(new char[] { '|' }).Count() < 4)
            {
                info.wrongInfo = "注册表对比数据错误";
                info.sameFlage = false;
                return info;
            }
            string keyName = info.regeditPath.Split(new char[] { '|' })[0];
            RegistryKey aimKey = null;
            var data1 = info.regeditPath.Split(new char[] { '|' })[1];
            var data2 = info.regeditPath.Split(new char[] { '|' })[2];
            var data3 = info.regeditPath.Split(new char[] { '|' })[3];
            if (keyName == "HKEY_CLASSES_ROOT")
            {
                aimKey = Registry.ClassesRoot.OpenSubKey(data1);
            }
            else if (keyName == "HKEY_CURRENT_USER")
            {
                aimKey = Registry.CurrentUser.OpenSubKey(data1);
            }
            else if (keyName == "HKEY_LOCAL_MACHINE")
            {
                aimKey = Registry.LocalMachine.OpenSubKey(data1);
            }
            else if (keyName == "HKEY_USERS")
            {
                aimKey = Registry.Users.OpenSubKey(data1);
            }
            else if (keyName == "HKEY_CURRENT_CONFIG")
            {
                aimKey = Registry.CurrentConfig.OpenSubKey(data1);
            }
            // An unknown root leaves aimKey null and is handled like a missing key.
            if (aimKey == null)
            {
                // In fix mode, a missing key is queued in listNeedFixRegist with an explanatory
                // wrongInfo, and sameFlage keeps the value the entry came in with. Outside fix
                // mode, a missing key is a failure.
                if (fix)
                {
                    info.wrongInfo = "注册表查询为空,将会自动补充修复";
                    listNeedFixRegist.Add(info);
                }
                else
                {
                    info.wrongInfo = "注册表查询为空";
                    info.sameFlage = false;
                }
            }
            else
            {
                //return value
                object retValue = aimKey.GetValue(data2);
                if (retValue != null)
                {
                    try
                    {
                        data2 = retValue.ToString();
                    }
                    catch (Exception e)
                    {
                        info.wrongInfo = "注册表对比数据错误";
                        info.sameFlage = false;
                        LogHelper.WriteLog("注册表对比数据错误", e);
                        return info;
                    }


                    if (data2 == data3)
                    {
                        info.sameFlage = true;
                    }
                    else
                    {
                        // On a mismatch, wrongInfo is replaced, not appended to, with the read
                        // value and the expected value.
                        info.wrongInfo = "注册表值为:" + data2 + "应为:" + data3 + "\n";
                        info.sameFlage = false;
                    }
                }
                else
                {
                    if (fix)
                    {
                        info.wrongInfo = "注册表查询为空,将会自动补充修复";
                        listNeedFixRegist.Add(info);
                    }
                    else
                    {
                        info.wrongInfo = "注册表查询为空";
                        info.sameFlage = false;
                    }
                }
                // The opened key is closed on both the compared-value path and the missing-value
                // path.
                aimKey.Close();
            }
            return info;
        }
        private SoftwareInfo GetSIByRegedit(SoftwareInfo info)
        {

            // Expects regeditPath to hold at least three '|' parts (root|subkey|valueName); with
            // fewer parts the indexing throws. A missing key sets wrongInfo but leaves sameFlage
            // unchanged.
            string keyName = info.regeditPath.Split(new char[] { '|' })[0];
            RegistryKey aimKey = null;
            object retValue = null;
            if (keyName == "HKEY_CLASSES_ROOT")
            {
                aimKey = Registry.ClassesRoot.OpenSubKey(info.regeditPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_CURRENT_USER")
            {
                aimKey = Registry.CurrentUser.OpenSubKey(info.regeditPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_LOCAL_MACHINE")
            {
                aimKey = Registry.LocalMachine.OpenSubKey(info.regeditPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_USERS")
            {
                aimKey = Registry.Users.OpenSubKey(info.regeditPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_CURRENT_CONFIG")
            {
                aimKey = Registry.CurrentConfig.OpenSubKey(info.regeditPath.Split(new char[] { '|' })[1]);
            }
            if (aimKey == null)
            {
                info.wrongInfo = "注册表查询为空。";
            }
            else
            {
                retValue = aimKey.GetValue(info.regeditPath.Split(new char[] { '|' })[2]);
            }
            // The incoming value chooses the result. "去除引号" stores the registry text with every
            // double quote removed, so "\"C:\App\run.exe\" -x" becomes "C:\App\run.exe -x". An
            // empty value stores the text as it is. Any other value is left untouched.
            if (retValue != null && info.value == "去除引号")
            {
                info.value = retValue.ToString().Replace("\"", "");
            }
            else if (retValue != null && info.value == "")
            {
                info.value = retValue.ToString();
            }
            return info;
        }
        public string GetRegistryValue(string registryPath)
        {
            // Needs at least three '|' parts. The result is "注册表查询为空。" when the key cannot be
            // opened. Otherwise it is the value text with a leading '|', or "|null" when the value
            // does not exist, so callers can recognise a found key by that leading '|'.
            string keyName = registryPath.Split(new char[] { '|' })[0];
            RegistryKey aimKey = null;
            object retValue = null;
            string ret = "null";
            if (keyName == "HKEY_CLASSES_ROOT")
            {
                aimKey = Registry.ClassesRoot.OpenSubKey(registryPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_CURRENT_USER")
            {
                aimKey = Registry.CurrentUser.OpenSubKey(registryPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_LOCAL_MACHINE")
            {
                aimKey = Registry.LocalMachine.OpenSubKey(registryPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_USERS")
            {
                aimKey = Registry.Users.OpenSubKey(registryPath.Split(new char[] { '|' })[1]);
            }
            if (keyName == "HKEY_CURRENT_CONFIG")
            {
                aimKey = Registry.CurrentConfig.OpenSubKey(registryPath.Split(new char[] { '|' })[1]);
            }
            if (aimKey == null)
            {
                ret = "注册表查询为空。";
            }
            else
            {
                string aimKeyString = registryPath.Split(new char[] { '|' })[2];
                retValue = aimKey.GetValue(aimKeyString);
                if (retValue != null)
                {
                    ret = retValue.ToString();
                }
                ret = "|" + ret;
            }
            return ret;
        }
        /// <summary>
        /// 进行文件判断信息
        /// </summary>
        /// <param name="softwareInfo">本地路径信息</param>
        private SoftwareInfo FilePathInfo(SoftwareInfo softwareInfo)
        {
            // Expands the same placeholders as GetConSIByPath, then runs VersionCheck and MD5Check
            // on the expanded value. MD5Check runs last and sets sameFlage itself, so the returned
            // flag is the hash result, while wrongInfo keeps the text appended by both checks.
            FileInfo fileInfo = null;
            softwareInfo.value = softwareInfo.value.Replace(@"{userappdata}", @"C:\Users\Administrator\AppData\Roaming");
            softwareInfo.value = softwareInfo.value.Replace(@"{app}", @"C:\Program Files (x86)");
            string winDir = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            softwareInfo.value = softwareInfo.value.Replace(@"%USERPROFILE%", winDir);
            if (softwareInfo.value.Contains(@"{AppData}"))
            {
                string spetialPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                softwareInfo.value = softwareInfo.value.Replace(@"{AppData}", spetialPath);
            }
            try
            {
                // The FileInfo constructor throws for malformed paths. fileInfo then stays null,
                // which both checks treat as a missing file.
                fileInfo = new FileInfo(softwareInfo.value);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("从本地路径验证文件是否存在失败:" + softwareInfo.value, e);
            }
            softwareInfo = VersionCheck(fileInfo, softwareInfo);
            softwareInfo = MD5Check(fileInfo, softwareInfo);
            return softwareInfo;
        }
        /// <summary>
        /// 版本判断
        /// </summary>
        /// <param name="fileInfo">文件信息</param>
        /// <param name="softwareInfo">软件信息</param>
        private SoftwareInfo VersionCheck(FileInfo fileInfo, SoftwareInfo softwareInfo)
        {
            // A FileInfo exists here even for a path with no file behind it. In that case
            // GetVersionInfo throws, the error is logged, and the missing local version is
            // reported.
            if (fileInfo != null)
            {
                // A listed version of "null" or "无" turns off the version comparison and passes.
                if (softwareInfo.version != "null" && softwareInfo.version != "无")
                {
                    FileVersionInfo fileVersion = null;
                    try
                    {
                        fileVersion = FileVersionInfo.GetVersionInfo(@softwareInfo.value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteLog("从路径获取版本失败" + @softwareInfo.value, e);
                    }
                    if (fileVersion != null && fileVersion.FileVersion != null)
                    {
                        var verion = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." + fileVersion.FileBuildPart + "." + fileVersion.FilePrivatePart;
                        if (verion == softwareInfo.version)
                        {
                            softwareInfo.sameFlage = true;
                        }
                        else
                        {
                            softwareInfo.wrongInfo += "版本号不符合!正确版本为:";
                            softwareInfo.wrongInfo += softwareInfo.version;
                            softwareInfo.wrongInfo += "本地版本为:";
                            softwareInfo.wrongInfo += verion;
                            softwareInfo.wrongInfo += "。";
                            softwareInfo.sameFlage = false;
                        }
                    }
                    else if (fileVersion == null || fileVersion.FileVersion == null)
                    {
                        // This branch also covers a file without a version resource, so a file
                        // that lacks the listed version fails rather than passes.
                        softwareInfo.wrongInfo += "版本号不符合!正确版本为:";
                        softwareInfo.wrongInfo += softwareInfo.version;
                        softwareInfo.wrongInfo += "无本地版本号。";
                        softwareInfo.sameFlage = false;
                    }
                    else
                    {
                        softwareInfo.sameFlage = true;
                    }
                }
                else
                {
                    softwareInfo.sameFlage = true;
                }
            }
            else
            {
                softwareInfo.wrongInfo = "文件不存在!";
                softwareInfo.sameFlage = false;
            }
            return softwareInfo;
        }
        /// <summary>
        /// 判断文件和原来的MD5值是否相同
        /// </summary>
        /// <param name="fileInfo">本地文件信息</param>
        /// <param name="softwareInfo">软件信息</param>
        private SoftwareInfo MD5Check(FileInfo fileInfo, SoftwareInfo softwareInfo)
        {
            // Unlike VersionCheck, this tests Exists. A missing file therefore overwrites
            // wrongInfo with "文件不存在!" instead of appending to it.
            if (fileInfo != null && fileInfo.Exists)
            {
                string md5Value = GetMD5HashFromFile(softwareInfo.value);
                // "null" is the failure marker from GetMD5HashFromFile, reported here as
                // insufficient permission.
                if (md5Value == "null")
                {
                    softwareInfo.wrongInfo += "MD5权限不足!";
                    softwareInfo.sameFlage = false;
                }
                else
                {
                    // Both sides are uppercased before comparing, so the listed hash may be in
                    // either case. The uppercased md5 is also kept on the entry.
                    md5Value = md5Value.ToUpper();
                    softwareInfo.md5 = softwareInfo.md5.ToUpper();
                    if (softwareInfo.md5 == md5Value)
                    {
                        softwareInfo.sameFlage = true;
                    }
                    else
                    {
                        softwareInfo.wrongInfo += "MD5值不符合!本地MD5为:";
                        softwareInfo.wrongInfo += md5Value;
                        softwareInfo.wrongInfo += "正确MD5值:";
                        softwareInfo.wrongInfo += softwareInfo.md5;
                        softwareInfo.wrongInfo += "\n";
                        softwareInfo.sameFlage = false;
                    }
                }
            }
            else
            {
                softwareInfo.wrongInfo = "文件不存在!";
                softwareInfo.sameFlage = false;
            }
            return softwareInfo;
        }
        /// <summary>
        /// 获取文件MD5
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetMD5HashFromFile(string fileName)
        {
            // Returns the MD5 of the whole file as 32 lowercase hex digits, two per byte. After
            // logging any failure to open or read, it returns the string "null" instead, and
            // callers test for that string rather than for a null reference.
            try
            {
                FileStream file = File.OpenRead(fileName);
                MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
                byte[] retVal = md5CryptoService.ComputeHash(file);
                file.Close();

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("从路径获取MD5值失败" + fileName, e);
                return "null";
            }
        }
        /// <summary>
        /// 获取文件版本
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetVersionFromFile(string fileName)
        {
            // Returns the four-part version text, built as in VersionCheck, or null when the file
            // has no version resource or cannot be read.
            FileVersionInfo fileVersion = null;
            try
            {
                fileVersion = FileVersionInfo.GetVersionInfo(fileName);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("从路径获取版本失败" + fileName, e);
            }
            string verion = null;
            if (fileVersion != null && fileVersion.FileVersion != null)
            {
                verion = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." + fileVersion.FileBuildPart + "." + fileVersion.FilePrivatePart;
            }
            return verion;
        }
    }
}
