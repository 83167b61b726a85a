/*
 * Global settings: the test-environment switch and a version label built once from the running
 * assembly.
 */
using System.Reflection;

namespace ClientTool
{
    public class CommonData
    {
        /// <summary>
        /// true 使用测试环境的服务地址
        /// </summary>
        public static bool testModel = false;

        public static string VerInfo = "版本: " + Assembly.GetExecutingAssembly().GetName().Version;
    }
}
