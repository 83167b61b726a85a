/*
 * Loads CheckData.json from the program folder into per-project check entries, conflict entries,
 * installer addresses and page groups, and answers lookups over them. Each instance deserializes
 * the file afresh, so instances do not share changes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ClientTool
{
    /// <summary>
    /// 读取随程序发布的检测数据 CheckData.json
    /// </summary>
    public class DateManager
    {
        private class CheckData
        {
            //项目名 -> 检测项
            public Dictionary<string, List<SoftwareInfo>> projects = new Dictionary<string, List<SoftwareInfo>>();
            //冲突项
            public List<SoftwareInfo> conflicts = new List<SoftwareInfo>();
            //项目名 -> 安装包地址
            public Dictionary<string, string> downloads = new Dictionary<string, string>();
            //一键体检页的分组 -> 项目名
            public Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
        }

        private readonly CheckData data;

        public DateManager()
        {
            try
            {
                // A missing file or invalid JSON is logged, and data stays null.
                data = JsonConvert.DeserializeObject<CheckData>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckData.json")));
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("读取检测数据失败", e);
            }
            // Falls back to empty collections. A field absent from the JSON keeps its
            // initializer's empty value.
            data = data ?? new CheckData();
            // 读入的检测项先视为正常，由各项检测改写（纯注册表项及待补充的注册表项保持正常）
            foreach (List<SoftwareInfo> infos in data.projects.Values.Concat(new[] { data.conflicts }))
            {
                for (int i = 0; i < infos.Count; i++)
                {
                    SoftwareInfo info = infos[i];
                    info.sameFlage = true;
                    infos[i] = info;
                }
            }
        }

        public List<SoftwareInfo> conflictInfo
        {
            get { return data.conflicts; }
        }

        public Dictionary<string, List<string>> checkGroups
        {
            get { return data.groups; }
        }

        public List<SoftwareInfo> GetSoftwareInfos(string projectName)
        {
            List<SoftwareInfo> infos;
            // An unknown project name gets a new empty list that is not stored in data.
            return data.projects.TryGetValue(projectName, out infos) ? infos : new List<SoftwareInfo>();
        }

        /// <summary>
        /// 项目安装包的下载地址
        /// </summary>
        public string MakeDownloadJson(string projectName)
        {
            string address;
            if (!data.downloads.TryGetValue(projectName, out address))
            {
                LogHelper.WriteErrorLog("未能找到安装包地址,项目名:" + projectName);
                // Callers get an empty string rather than null and must check for it.
                return "";
            }
            return address;
        }
    }
}
