/*
 * Selects which inspection-page icon to show: ok, refresh, warning or item.
 */
namespace ClientTool
{
    /// <summary>
    /// 检测页图标（Images/Inspect）
    /// </summary>
    public enum ImageType
    {
        Ok,
        Refresh,
        Warn,
        ItemImg
    }
}
