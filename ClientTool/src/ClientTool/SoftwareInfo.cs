namespace ClientTool
{
    /// <summary>
    /// 检测项（CheckData.json 中的一条），CheckManager 复制、修改后再存回
    /// </summary>
    public struct SoftwareInfo
    {
        //名称
        public string name;
        //纯路径, 纯注册表, 仅验证注册表, 修复注册表, 注册表+路径
        public string type;
        public string value;
        public string filePath;
        //hive|key|value[|应有的值]
        public string regeditPath;
        //"无" 不校验版本
        public string version;
        public string md5;
        //问题分组
        public string checkType;
        //是否检查进程已启动（冲突项：是否正在运行）
        public bool checkProcess;
        //检测结果，true 为正常
        public bool sameFlage;
        public string wrongInfo;
    }

    /// <summary>
    /// 系统版本，32位64位，IE版本
    /// </summary>
    public struct SystemInfo
    {
        public string systemVersion;
        public string bitsInfo;
        public string otheInfo;
    }
}
