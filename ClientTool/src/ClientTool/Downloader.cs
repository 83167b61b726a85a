/*
 * A holder for DownloadPackage, which pairs a source address with a local save path.
 */
namespace ClientTool
{
    public class Downloader
    {
        /// <summary>
        /// 下载地址与保存路径
        /// </summary>
        public class DownloadPackage
        {
            public string Address { get; set; }
            public string FileName { get; set; }
        }
    }
}
