/*
 * Turns detection result lines into the group list on the inspection page. The shared instance
 * owns Headers, an observable list that bound views follow. Updates only append to Headers and
 * never clear it, so earlier groups stay until something else removes them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace ClientTool.Data
{
    /// <summary>
    /// 检测页的问题分组
    /// </summary>
    public class InspectItemInit
    {
        public static readonly InspectItemInit Instance = new InspectItemInit();

        private InspectItemInit() { }

        public ObservableCollection<InspectItem> Headers { get; } = new ObservableCollection<InspectItem>();

        /// <summary>
        /// 软件、注册表与冲突的检测结果，每组一条 "问题项: 分组原因:存在N条异常地址"；没有问题时返回 true
        /// </summary>
        public bool UpdateDataSource(List<string> listStr)
        {
            foreach (string str in listStr)
            {
                // 分组名即 GetSoftwareInfoDetails 的键；其他文本（未找到项目、浏览器项）原样显示
                Match match = Regex.Match(str, "^问题项: (.*?)原因:");
                Headers.Add(new InspectItem { Name = match.Success ? match.Groups[1].Value : str });
            }
            // Returns true only when there were no result lines to add.
            return listStr.Count == 0;
        }

        /// <summary>
        /// 系统信息不分组，读不到系统版本时返回 false
        /// </summary>
        public bool UpdateSysDataSource(SystemInfo systemInfo)
        {
            LogHelper.WriteLog("系统:" + systemInfo.systemVersion + " " + systemInfo.bitsInfo + "位 IE版本:" + systemInfo.otheInfo);
            // Only the system version decides the result. Bits and IE version are just logged.
            return !string.IsNullOrEmpty(systemInfo.systemVersion);
        }

        /// <summary>
        /// 浏览器检测结果，每条含 IE浏览器未启用，即 UserControlErroInfo 的键
        /// </summary>
        public bool UpdateBrowserDataSource(List<string> listStr)
        {
            return UpdateDataSource(listStr);
        }
    }

    /// <summary>
    /// 一个问题分组，显示及 Tag 均为分组名
    /// </summary>
    public class InspectItem
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
