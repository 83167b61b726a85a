// STAND-IN: the seal licence client. The real client asks the licence server to renew the seal
// licence kept on the key; this stand-in is a licence server that always refuses, so no seal
// licence update ever passes: KeyLicUpdate answers a non-zero error code, FormMsgErrorCode its text.
namespace ClientTool
{
    public static class LicRegClient
    {
        /// <summary>
        /// 授权服务器拒绝更新签章授权
        /// </summary>
        private const uint LIC_ERR_REFUSED = 0x0A000001;

        /// <summary>
        /// 更新 Key 中的签章授权，返回 0 表示成功
        /// </summary>
        public static uint KeyLicUpdate()
        {
            LogHelper.WriteErrorLog("KeyLicUpdate: 授权服务器拒绝更新签章授权");
            return LIC_ERR_REFUSED;
        }

        /// <summary>
        /// 错误码对应的提示
        /// </summary>
        public static string FormMsgErrorCode(uint errorCode)
        {
            if (errorCode == LIC_ERR_REFUSED)
            {
                return "签章授权更新失败：授权服务器拒绝了本次更新，请联系人工客服。";
            }
            return "签章授权更新失败，错误码: 0x" + errorCode.ToString("X8");
        }
    }
}
