namespace ClientTool.VO
{
    /// <summary>
    /// 注册表值：名称、CLR 类型名、数据
    /// </summary>
    public class RegDataInfo
    {
        public string name;
        public string type;
        public object data;
    }
}
