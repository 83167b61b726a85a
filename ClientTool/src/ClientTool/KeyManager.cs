/*
 * Single access point to the hardware key, backed by one HaitaiKey. KeyReader is set only when
 * OpenDevice succeeds and is cleared by CloseDevice. While no key is open, the getters therefore
 * return null or false. It also remembers whether the last PIN check reported a lock, and a
 * successful unblock clears that.
 */
using System.Text;
using ClientTool.VO;

namespace ClientTool
{
    /// <summary>
    /// Key 管理：打开插入的 Key，KeyReader 在打开后才有值。
    /// </summary>
    public class KeyManager
    {
        public static readonly KeyManager Instance = new KeyManager();

        private readonly HaitaiKey haitaiKey = new HaitaiKey();
        /// <summary>
        /// Set by VerifyPIN and cleared only by a successful UnblockPIN.
        /// </summary>
        private bool pinLocked = false;

        public KeyReaderBase KeyReader { get; private set; }

        private KeyManager() { }

        /// <summary>
        /// 打开插入的 Key，返回 0 表示成功
        /// </summary>
        public uint OpenDevice()
        {
            uint ret = haitaiKey.OpenDevice();
            // A failed open leaves KeyReader null, even if an earlier open had set it.
            KeyReader = ret == 0 ? haitaiKey : null;
            return ret;
        }

        public void CloseDevice()
        {
            // Closes through haitaiKey directly, so handles are released even when KeyReader is
            // already null.
            haitaiKey.CloseDevice();
            KeyReader = null;
        }

        /// <summary>
        /// 等待 Key 插拔：1 插入，2 拔出，0 等待被取消或失败
        /// </summary>
        public uint WaitForDevEvent()
        {
            // Goes to haitaiKey directly and does not need an open key.
            return haitaiKey.WaitForDevEvent();
        }

        public bool IsDeviceState()
        {
            // Only a reported state of exactly 1 counts as true.
            return KeyReader != null && KeyReader.GetDevState() == 1;
        }

        public bool IsCerList()
        {
            return KeyReader != null && KeyReader.certificateList.Count > 0;
        }

        public string GetConnectName()
        {
            return KeyReader?.connectName;
        }

        public string GetDeviceName()
        {
            return KeyReader?.GetDeviceName();
        }

        public string GetAppName()
        {
            // The app name comes from a fixed-size byte buffer, so trailing NUL characters are
            // trimmed.
            return KeyReader?.appName?.TrimEnd('\0');
        }

        public KeyEmum GetKeyType()
        {
            // Checks run in order and the first match wins. With no open key the name is empty,
            // which gives Unknown.
            string name = GetConnectName() ?? "";
            if (name.Contains("Longmai"))
            {
                return KeyEmum.Longmai;
            }
            if (name.Contains("HSIC"))
            {
                return KeyEmum.Huashen;
            }
            if (name.Contains("CFCA"))
            {
                return KeyEmum.CfcaKey;
            }
            return KeyEmum.Unknown;
        }

        public bool VerifyPIN(uint ulPINType, StringBuilder szPIN, ref uint pulRetryCount)
        {
            if (KeyReader == null)
            {
                // With no open key this fails without touching pulRetryCount or the lock flag.
                return false;
            }
            bool ok = KeyReader.VerifyPIN(ulPINType, szPIN, ref pulRetryCount) == 0;
            // Example: a failed check reporting 0 retries sets the lock, one reporting 3 clears
            // it, and any success clears it.
            pinLocked = !ok && pulRetryCount == 0;
            return ok;
        }

        /// <summary>
        /// 最近一次校验口令时 Key 报告口令已锁死
        /// </summary>
        public bool IsPINLocked()
        {
            return pinLocked;
        }

        public uint UnblockPIN(StringBuilder adminPin, StringBuilder userPin, ref uint pulRetryCount)
        {
            // Unlike VerifyPIN, this call goes to haitaiKey even when no key is open.
            uint ret = haitaiKey.UnblockPIN(adminPin, userPin, ref pulRetryCount);
            // A zero result clears the lock, and a failure leaves it as it was.
            pinLocked = pinLocked && ret != 0;
            return ret;
        }

        public uint InitDevice(StringBuilder appName, StringBuilder adminPin, StringBuilder userPin)
        {
            return haitaiKey.InitDevice(appName, adminPin, userPin);
        }
    }
}
