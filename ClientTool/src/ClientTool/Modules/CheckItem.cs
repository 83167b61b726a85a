/*
 * One health-check item: its name and the index of its tab.
 */
namespace ClientTool.Modules
{
    /// <summary>
    /// 一键体检的项目
    /// </summary>
    public class CheckItem
    {
        public string ItemName { get; set; }
        //所在分组（标签页）的序号
        public int SelTabIndex { get; set; }
    }
}
