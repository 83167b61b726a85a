/*
 * Fetches the newest version number from a fixed URL and compares it with the running assembly's
 * version. When it is newer, it can ask the user and open the download in the browser. One lazily
 * created instance is shared.
 */
using System;
using System.Reflection;
using ClientTool.Helper;
using ClientTool.Views;

namespace ClientTool
{
    /// <summary>
    /// 检查更新：服务端返回最新版本号
    /// </summary>
    public class UpdateManager
    {
        private static UpdateManager instance;

        public static UpdateManager GetInstance()
        {
            if (instance == null)
            {
                instance = new UpdateManager();
            }
            return instance;
        }

        private const string VersionUrl = "http://update.ca-portal.example/ClientTool/version";
        private const string DownloadUrl = "http://update.ca-portal.example/ClientTool/ClientTool.exe";

        /// <summary>
        /// 有新版本时返回 true；showTip 为 true 时提示下载
        /// </summary>
        public bool CheckUpdate(bool showTip)
        {
            string htmlRet = HttpHelper.GetDataGetHtml(VersionUrl);
            Version latest;
            // An unreachable server and a body that is not a version string, such as an HTML page,
            // both log and return false, so a failure looks the same as no update.
            if (htmlRet.Contains("Network error") || !Version.TryParse(htmlRet.Trim(), out latest))
            {
                LogHelper.WriteLog("检查更新失败: " + htmlRet);
                return false;
            }
            // Compares parsed versions, so 1.2.10 beats 1.2.9 where a string comparison would not;
            // an equal or older version means no update.
            if (latest <= Assembly.GetExecutingAssembly().GetName().Version)
            {
                return false;
            }
            // Show is true only for the second button, here labelled download. Cancel or closing
            // skips the browser, but the method still returns true.
            if (showTip && MessageBoxView.Show("检查更新", "发现新版本 " + latest + "，是否下载？", null, true, "取消", "下载").Value)
            {
                CommonHelper.OpenBrowser(DownloadUrl);
            }
            return true;
        }
    }
}
