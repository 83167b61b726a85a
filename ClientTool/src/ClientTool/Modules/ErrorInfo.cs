/*
 * A plain row of three strings for the problem-details list.
 */
namespace ClientTool.Modules
{
    /// <summary>
    /// 问题详情的一行
    /// </summary>
    public class ErrorInfo
    {
        public string Name { get; set; }
        public string Info { get; set; }
        public string Solve { get; set; }
    }
}
