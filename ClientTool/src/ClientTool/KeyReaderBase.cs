/*
 * Base for key readers: derived classes implement the device, PIN and subject-field operations,
 * while the shared methods read certificate details from certificateList. Every certificate
 * accessor goes through Cert, which picks index 0 for the signing certificate and index 1 for the
 * encryption one. The list must therefore already hold both entries before any accessor is called
 * with bSignFlag false. Subject and issuer items are pulled out of the distinguished-name strings
 * by SubJectItem.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace ClientTool
{
    /// <summary>
    /// Key 读取基类。certificateList 中签名证书在 0，加密证书在 1。
    /// </summary>
    public abstract class KeyReaderBase
    {
        public List<X509Certificate> certificateList = new List<X509Certificate>();
        public IntPtr deviceHandle;
        public IntPtr appHandle;
        public IntPtr containerHandle;
        public string connectName;
        public string containerName;
        public string appName;

        public abstract uint OpenDevice();
        public abstract void CloseDevice();
        public abstract uint InitDevice(StringBuilder appName, StringBuilder adminPin, StringBuilder userPin);
        public abstract uint GetDevState();
        public abstract string GetDeviceID();
        public abstract string GetDeviceName();
        public abstract uint WaitForDevEvent();
        public abstract uint VerifyPIN(uint ulPINType, StringBuilder szPIN, ref uint pulRetryCount);
        public abstract uint UnblockPIN(StringBuilder adminPin, StringBuilder userPin, ref uint pulRetryCount);
        public abstract string GetC(bool bSignFlag = true);
        public abstract string GetCN(bool bSignFlag = true);
        public abstract string GetG(bool bSignFlag = true);
        public abstract string GetL(bool bSignFlag = true);
        public abstract string GetO(bool bSignFlag = true);
        public abstract string GetOU(bool bSignFlag = true);
        public abstract string GetS(bool bSignFlag = true);
        public abstract string GetT(bool bSignFlag = true);

        private X509Certificate Cert(bool bSignFlag)
        {
            // Indexes the List directly, so a list with fewer entries than the chosen index throws
            // ArgumentOutOfRangeException rather than returning null.
            return certificateList[bSignFlag ? 0 : 1];
        }

        public string GetCASerialNumber(bool bSignFlag = true)
        {
            return Cert(bSignFlag).GetSerialNumberString();
        }

        public string GetCAName(bool bSignFlag = true)
        {
            return SubJectItem(Cert(bSignFlag).Subject, "CN=");
        }

        public string GetIssuer(bool bSignFlag = true)
        {
            return SubJectItem(Cert(bSignFlag).Issuer, "CN=");
        }

        public string GetRealName(bool bSignFlag = true)
        {
            return SubJectItem(Cert(bSignFlag).Subject, "OID.2.5.4.1=");
        }

        public string GetStartTime(bool bSignFlag = true)
        {
            return Cert(bSignFlag).GetEffectiveDateString();
        }

        public string GetEndTime(bool bSignFlag = true)
        {
            return Cert(bSignFlag).GetExpirationDateString();
        }

        /// <summary>
        /// 取主题中的一项，如 "CN="；没有时返回空。逗号在引号内时不分隔。
        /// </summary>
        public string SubJectItem(string subject, string item)
        {
            // The lookahead splits only at commas followed by an even number of quotes, which
            // means commas outside quoted values. For CN="Dept, A", O=Org the parts are CN="Dept,
            // A" and O=Org, so item O= gives Org and item CN= gives Dept, A. Only the first
            // matching part is returned, with leading and trailing quotes trimmed; no match gives
            // an empty string.
            foreach (string part in Regex.Split(subject, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)"))
            {
                if (part.Trim().StartsWith(item))
                {
                    return part.Trim().Substring(item.Length).Trim('"');
                }
            }
            return "";
        }
    }
}
