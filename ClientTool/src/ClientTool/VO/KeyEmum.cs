namespace ClientTool.VO
{
    /// <summary>
    /// Key 厂商类型
    /// </summary>
    public enum KeyEmum
    {
        Unknown,
        Longmai,
        Huashen,
        CfcaKey
    }
}
