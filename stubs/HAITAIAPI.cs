// STAND-IN for the token vendor's SKF library (the GM/T 0016 device API that HaitaiKey calls).
// A real build calls the vendor's native DLL; this stand-in works on the token folder of
// stubs/Token.cs instead: device name, label and serial, one application and one container,
// the user and admin PINs with their retry counts, and the sign/encryption certificates.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using garverex.esa.pri;

namespace ClientTool
{
    public class HAITAIAPI
    {
        public const uint SAR_OK = 0;
        public const uint SAR_FAIL = 0x0A000001;
        public const uint SAR_INVALIDHANDLEERR = 0x0A000005;
        public const uint SAR_BUFFER_TOO_SMALL = 0x0A000020;
        public const uint SAR_DEVICE_REMOVED = 0x0A000023;
        public const uint SAR_PIN_INCORRECT = 0x0A000024;
        public const uint SAR_PIN_LOCKED = 0x0A000025;
        public const uint SAR_APPLICATION_NOT_EXISTS = 0x0A00002E;

        public struct DEVINFO
        {
            public string Label;
            public string SerialNumber;
        }

        private static readonly Dictionary<IntPtr, string> handles = new Dictionary<IntPtr, string>();
        private static int nextHandle = 0;
        private static bool cancelWait = false;

        private static IntPtr Open(string kind)
        {
            lock (handles)
            {
                IntPtr handle = new IntPtr(++nextHandle);
                handles[handle] = kind;
                return handle;
            }
        }

        private static bool IsOpen(IntPtr handle, string kind)
        {
            lock (handles)
            {
                string value;
                return Token.Present && handles.TryGetValue(handle, out value) && value == kind;
            }
        }

        private static uint Close(IntPtr handle)
        {
            lock (handles)
            {
                return handles.Remove(handle) ? SAR_OK : SAR_INVALIDHANDLEERR;
            }
        }

        private static uint CopyName(string name, byte[] buffer, ref uint size)
        {
            byte[] bytes = Encoding.GetEncoding(936).GetBytes(name);
            if (bytes.Length + 2 > buffer.Length)
            {
                return SAR_BUFFER_TOO_SMALL;
            }
            Array.Copy(bytes, buffer, bytes.Length);
            size = (uint)bytes.Length + 2;
            return SAR_OK;
        }

        /// <summary>
        /// bPresent is ignored here, and only the inserted key is ever listed. The real SKF_EnumDev
        /// lists every supported device when bPresent is false. It also writes NUL-terminated names
        /// ended by a second NUL, which this stub counts in pulSize but never writes.
        /// </summary>
        public static uint SKF_EnumDev(bool bPresent, StringBuilder szNameList, ref uint pulSize)
        {
            string name = Token.Present ? Token.Get("name") : "";
            szNameList.Append(name);
            pulSize = (uint)name.Length + 2;
            return SAR_OK;
        }

        public static uint SKF_ConnectDev(string szName, ref IntPtr phDev)
        {
            if (!Token.Present || szName != Token.Get("name"))
            {
                return SAR_DEVICE_REMOVED;
            }
            phDev = Open("dev");
            return SAR_OK;
        }

        public static uint SKF_DisConnectDev(IntPtr hDev)
        {
            return Close(hDev);
        }

        public static uint SKF_GetDevState(string szDevName, ref uint pulDevState)
        {
            pulDevState = Token.Present && szDevName == Token.Get("name") ? 1u : 0u;
            return SAR_OK;
        }

        public static uint SKF_GetDevInfo(IntPtr hDev, ref DEVINFO pDevInfo)
        {
            if (!IsOpen(hDev, "dev"))
            {
                return SAR_INVALIDHANDLEERR;
            }
            pDevInfo.Label = Token.Get("label");
            pDevInfo.SerialNumber = Token.Get("serial");
            return SAR_OK;
        }

        public static uint SKF_EnumApplication(IntPtr hDev, byte[] szAppName, ref uint pulSize)
        {
            return IsOpen(hDev, "dev") ? CopyName(Token.Get("app"), szAppName, ref pulSize) : SAR_INVALIDHANDLEERR;
        }

        public static uint SKF_OpenApplication(IntPtr hDev, string szAppName, ref IntPtr phApp)
        {
            if (!IsOpen(hDev, "dev"))
            {
                return SAR_INVALIDHANDLEERR;
            }
            if (szAppName.TrimEnd('\0') != Token.Get("app"))
            {
                return SAR_APPLICATION_NOT_EXISTS;
            }
            phApp = Open("app");
            return SAR_OK;
        }

        public static uint SKF_CloseApplication(IntPtr hApp)
        {
            return Close(hApp);
        }

        public static uint SKF_EnumContainer(IntPtr hApp, byte[] szContainerName, ref uint pulSize)
        {
            return IsOpen(hApp, "app") ? CopyName(Token.Get("container"), szContainerName, ref pulSize) : SAR_INVALIDHANDLEERR;
        }

        public static uint SKF_OpenContainer(IntPtr hApp, StringBuilder szContainerName, ref IntPtr phContainer)
        {
            if (!IsOpen(hApp, "app"))
            {
                return SAR_INVALIDHANDLEERR;
            }
            if (szContainerName.ToString().TrimEnd('\0') != Token.Get("container"))
            {
                return SAR_FAIL;
            }
            phContainer = Open("con");
            return SAR_OK;
        }

        public static uint SKF_CloseContainer(IntPtr hContainer)
        {
            return Close(hContainer);
        }

        public static uint SKF_ExportCertificate(IntPtr hContainer, bool bSignFlag, byte[] pbCert, int[] pulCertLen)
        {
            if (!IsOpen(hContainer, "con"))
            {
                return SAR_INVALIDHANDLEERR;
            }
            byte[] cert = Token.Read(bSignFlag ? "sign.cer" : "enc.cer");
            if (cert == null)
            {
                return SAR_FAIL;
            }
            if (cert.Length > pulCertLen[0])
            {
                return SAR_BUFFER_TOO_SMALL;
            }
            Array.Copy(cert, pbCert, cert.Length);
            pulCertLen[0] = cert.Length;
            return SAR_OK;
        }

        /// <summary>ulPINType: 0 管理员口令, 1 用户口令</summary>
        private static string PinName(uint ulPINType)
        {
            return ulPINType == 0 ? "admin" : "user";
        }

        public static uint SKF_GetPINInfo(IntPtr hApp, uint ulPINType, ref uint pulMaxRetryCount, ref uint pulRemainRetryCount, ref bool pbDefaultPin)
        {
            if (!IsOpen(hApp, "app"))
            {
                return SAR_INVALIDHANDLEERR;
            }
            pulMaxRetryCount = uint.Parse(Token.Get("maxRetry"));
            pulRemainRetryCount = uint.Parse(Token.Get(PinName(ulPINType) + "Retry"));
            // Always false here. The real SKF_GetPINInfo reports whether the PIN is still the
            // factory default.
            pbDefaultPin = false;
            return SAR_OK;
        }

        /// <summary>
        /// A wrong PIN lowers the retry count and reports it; at 0 the PIN is locked. The right one
        /// restores the count.
        /// </summary>
        public static uint SKF_VerifyPIN(IntPtr hApp, uint ulPINType, StringBuilder szPIN, ref uint pulRetryCount)
        {
            if (!IsOpen(hApp, "app"))
            {
                return SAR_INVALIDHANDLEERR;
            }
            string pin = PinName(ulPINType);
            uint remain = uint.Parse(Token.Get(pin + "Retry"));
            if (remain == 0)
            {
                pulRetryCount = 0;
                return SAR_PIN_LOCKED;
            }
            bool right = szPIN.ToString() == Token.Get(pin + "Pin");
            remain = right ? uint.Parse(Token.Get("maxRetry")) : remain - 1;
            Token.Set(pin + "Retry", remain.ToString());
            pulRetryCount = remain;
            return right ? SAR_OK : remain == 0 ? SAR_PIN_LOCKED : SAR_PIN_INCORRECT;
        }

        /// <summary>
        /// The admin PIN sets a new user PIN and restores its retry count.
        /// </summary>
        public static uint SKF_UnblockPIN(IntPtr hApp, StringBuilder szAdminPIN, StringBuilder szNewUserPIN, ref uint pulRetryCount)
        {
            uint ret = SKF_VerifyPIN(hApp, 0, szAdminPIN, ref pulRetryCount);
            if (ret != SAR_OK)
            {
                return ret;
            }
            Token.Set("userPin", szNewUserPIN.ToString());
            Token.Set("userRetry", Token.Get("maxRetry"));
            return SAR_OK;
        }

        /// <summary>
        /// Blocks until the key is inserted (event 1) or removed (event 2), or the wait is cancelled.
        /// </summary>
        public static uint SKF_WaitForDevEvent(StringBuilder szDevName, ref uint pulDevNameLen, ref uint pulEvent)
        {
            bool present = Token.Present;
            cancelWait = false;
            while (Token.Present == present)
            {
                if (cancelWait)
                {
                    return SAR_FAIL;
                }
                Thread.Sleep(500);
            }
            // On removal this stub returns an empty name. The real SKF_WaitForDevEvent names the
            // device the event concerns, removal included.
            string name = present ? "" : Token.Get("name");
            szDevName.Append(name);
            pulDevNameLen = (uint)name.Length;
            pulEvent = present ? 2u : 1u;
            return SAR_OK;
        }

        public static uint SKF_CancelWaitForDevEvent()
        {
            cancelWait = true;
            return SAR_OK;
        }
    }
}
