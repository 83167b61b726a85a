/*
 * Wraps a certificate-store library for the key. It reads the signing or encryption certificate,
 * builds certificate requests with a new or existing key, and installs issued certificates. Every
 * public method runs its work through Run, so any exception is logged with the method name and
 * becomes an empty string or false instead of propagating.
 */
using System;
using garverex.esa.pri;
using garverex.esa.pub;

namespace ClientTool
{
    /// <summary>
    /// 证书管理：通过证书库在 Key 上申请证书、安装签名及加密证书。失败时记录日志，返回空串或 false。
    /// </summary>
    public static class TopCertManager
    {
        /// <summary>
        /// 新密钥申请的主题，签发时由服务器设置真实主题
        /// </summary>
        private const string NewKeySubject = "CN=subject";

        /// <summary>
        /// Key 中的签名证书(isSign)或加密证书，没有时为 null
        /// </summary>
        private static Certificate KeyCert(bool isSign)
        {
            // Lists all certificates and parses each one's Base64 to learn whether its private key
            // is a signing key. It returns the first whose flag equals isSign, so any later match
            // is never seen.
            foreach (Certificate cert in InnerCertStoreInfo.listAllCerts())
            {
                if (new InnerCertInfo(cert.toBase64()).getJMCertInfo().priKeyInfo.isSignKey == isSign)
                {
                    return cert;
                }
            }
            return null;
        }

        /// <summary>
        /// On an exception the failed value is returned as it is. Callers therefore cannot tell a
        /// logged error from a real empty result, such as serialNumber with no certificate.
        /// </summary>
        private static T Run<T>(string name, T failed, Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("TopCertManager." + name, ex);
                return failed;
            }
        }

        /// <summary>
        /// Key 中证书的序列号，没有证书时为空串
        /// </summary>
        public static string serialNumber(bool isSign = true)
        {
            return Run("serialNumber", "", () => { Certificate cert = KeyCert(isSign); return cert == null ? "" : cert.serialNumber(); });
        }

        /// <summary>
        /// Key 中证书的 Base64，没有证书时为空串
        /// </summary>
        public static string toBase64(bool isSign = true)
        {
            return Run("toBase64", "", () => { Certificate cert = KeyCert(isSign); return cert == null ? "" : cert.toBase64(); });
        }

        /// <summary>
        /// 在证书库 vendorName（Longmai 或 HSIC）中生成新密钥并申请证书，返回 CSR 的 Base64
        /// </summary>
        public static string GenCsr(string vendorName)
        {
            // A new SM2 key is generated with a placeholder subject; a bad vendor name or store
            // error yields an empty string through Run.
            return Run("GenCsr", "", () => new InnerCertStoreInfo(vendorName).genCsr(GarverexAlg.SM2, NewKeySubject, InnerCertStoreInfo.MODE_NEWKEY).toBase64());
        }

        /// <summary>
        /// 用 Key 中证书的原密钥申请证书（延期、变更），返回 CSR 的 Base64
        /// </summary>
        public static string GenCsrByCert(bool isSign = true)
        {
            return Run("GenCsrByCert", "", () => InnerCertStoreInfo.genCsrWithOldKey(KeyCert(isSign)).toBase64());
        }

        /// <summary>
        /// 安装服务器返回的签名证书（P7B）
        /// </summary>
        public static bool InstallSignCert(string p7b)
        {
            // Success means install returned a non-null object.
            return Run("InstallSignCert", false, () => InnerCertStoreInfo.install(p7b) != null);
        }

        /// <summary>
        /// 安装加密证书：signCert 为签名证书，kmcCert 为加密证书，kmcRep1 为服务器加密的加密私钥
        /// </summary>
        public static bool InstallEncCert(string signCert, string kmcCert, string kmcRep1)
        {
            // Both certificate strings are parsed before install, so a parse failure throws inside
            // the lambda and Run returns false.
            return Run("InstallEncCert", false, () => InnerCertStoreInfo.install(new Certificate(new InnerCertInfo(signCert)), new Certificate(new InnerCertInfo(kmcCert)), kmcRep1) != null);
        }
    }
}
