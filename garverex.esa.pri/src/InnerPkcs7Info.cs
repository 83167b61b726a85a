/*
 * Parses a PKCS#7 blob once through CoreBrg.g_ParsePkcs7 and keeps the result. Its Base64 copy is
 * the input for every later instance operation: extracting content, decrypting in memory and
 * verifying signatures. Decryption picks the SKF or Windows bridge by CfgHolder mode and searches
 * the configured default stores. The static members do the same work on files given by path,
 * without parsing first. Verification returns the signer certificate string that the bridge
 * reports.
 */
using System;
using garverex.esa.pri;
using garverex.esa.pub;
using garverex.esa.pri.model.global;
using garverex.esa.pri.model.req.skf;
using garverex.esa.pri.model.resp.skf;
using garverex.esa.pri.model.req.win;
using garverex.esa.pri.model.resp.win;

namespace garverex.esa.pri
{
    class InnerPkcs7Info
    {
        /// <summary>
        /// verifyOption ORs one plaintext-location flag from the low bits with one
        /// certificate-location flag from bits 4 and 5. For example, CERT_IN_P7 | PLAIN_IN_P7 = 16
        /// + 1 = 17, and CERT_IN_P7 | PLAIN_IN_INPUT = 16 + 2 = 18.
        /// </summary>
        private static readonly int PLAIN_IN_P7 = 1;
        private static readonly int PLAIN_IN_INPUT = 2;

        private static readonly int CERT_IN_P7 = 1 << 4; // 16
        private static readonly int CERT_IN_INPUT = 1 << 5; // 32
        private JMPkcs7Info jmPkcs7Info;

        public InnerPkcs7Info(String b64Pkcs7)
        {
            var req = new garverex.esa.pri.model.req.global.ParsePkcs7Req();
            // The parse asks for certificates and Base64 but not content. needB64 fills
            // jmPkcs7Info.b64, which every other instance method sends back to the bridge.
            req.inType   = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            req.inParam  = b64Pkcs7;
            req.needCerts = true;
            req.needContent = false;
            req.needB64   = true;
            var resp = CoreBrg.g_ParsePkcs7(req);
            jmPkcs7Info = resp.pkcs7Info;
        }

        /// <summary>
        /// Binary input is Base64-encoded and then parsed by the string constructor.
        /// </summary>
        public InnerPkcs7Info(byte[] binPkcs7) : this(InnerUtil.b64Enc(binPkcs7))
        {
            
        }

        public Byte[] contentMessage()
        {
            // The content needs a second parse of the stored Base64 because the constructor skips
            // it. The returned content is then decoded from Base64 to bytes.
            var req = new garverex.esa.pri.model.req.global.ParsePkcs7Req();
            req.inType   = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            req.inParam  = jmPkcs7Info.b64;
            req.needCerts = false;
            req.needContent = true;
            req.needB64   = false;
            var resp = CoreBrg.g_ParsePkcs7(req);
            return InnerUtil.b64Dec(resp.pkcs7Info.content);
        }

        public byte[] decrypt()
        {
            String decStr;
            if (CfgHolder.isSKFMode())
            {
                // Input and output are both Base64 messages. outParam is PARAM_NOSET, so the
                // plaintext comes back in the response's result and is decoded to bytes at the
                // end.
                SkfDecPkcs7Req req = new SkfDecPkcs7Req();
                req.inType   = CoreBrg.IO_MSG | CoreBrg.IO_B64;
                req.inParam  = jmPkcs7Info.b64;
                req.outType  = CoreBrg.IO_MSG | CoreBrg.IO_B64;
                req.outParam = CoreBrg.PARAM_NOSET;
                req.certStoreNames = CfgHolder.getDefSkfCertStoreNames();
                decStr = CoreBrg.skf_DecPkcs7(req).result;
            }
            else
            {
                var req = new WinDecPkcs7Req();
                req.certStoreNames = CfgHolder.getDefWinCertStoreNames();
                req.inType   = CoreBrg.IO_MSG | CoreBrg.IO_B64;
                req.inParam  = jmPkcs7Info.b64;
                req.outType  = CoreBrg.IO_MSG | CoreBrg.IO_B64;
                req.outParam = CoreBrg.PARAM_NOSET;
                decStr = CoreBrg.win_DecPkcs7(req).result;
            }
            return InnerUtil.b64Dec(decStr);
        }

        /// <summary>
        /// 验证pkcs7签名，并返回签名证书
        /// </summary>
        /// <returns>返回签名的证书，验证失败则返回null</returns>
        public String verify()
        {
            var req = new garverex.esa.pri.model.req.global.VerifyPkcs7SignReq();
            req.b64cert       = CoreBrg.PARAM_NOSET;
            // Attached signature: both the signer certificate and the plaintext are taken from the
            // P7, so plainInParam is left unset.
            req.verifyOption  = CERT_IN_P7 | PLAIN_IN_P7;    
            req.signInParam   = jmPkcs7Info.b64;
            req.signInType    = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            req.plainInParam  = CoreBrg.PARAM_NOSET;
            req.plainInType   = CoreBrg.IO_MSG | CoreBrg.IO_U8;
            return CoreBrg.g_VerifyPkcs7Sign(req).resultCert;
        }

        /// <summary>
        /// 验证pkcs7签名(包含数据原文)，并返回签名证书
        /// </summary>
        /// <returns>返回签名的证书，验证失败则返回null</returns>
        public String verify(Byte[] binPlain)
        {
            var req = new garverex.esa.pri.model.req.global.VerifyPkcs7SignReq();
            req.b64cert       = CoreBrg.PARAM_NOSET;
            req.verifyOption  = CERT_IN_P7 | PLAIN_IN_INPUT;
            req.signInParam   = jmPkcs7Info.b64;
            req.signInType    = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            // Detached signature: the caller's plaintext is Base64-encoded, and plainInType says
            // B64 to match.
            req.plainInParam  = InnerUtil.b64Enc(binPlain);
            req.plainInType   = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            return CoreBrg.g_VerifyPkcs7Sign(req).resultCert; 
        }

        public String verifyFile(String plainFilePath)
        {
            // Works like the byte-array overload, but the bridge reads the plaintext as binary
            // from the file path.
            var req = new garverex.esa.pri.model.req.global.VerifyPkcs7SignReq();
            req.b64cert       = CoreBrg.PARAM_NOSET;
            req.verifyOption  = CERT_IN_P7 | PLAIN_IN_INPUT;
            req.signInParam   = jmPkcs7Info.b64;
            req.signInType    = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            req.plainInParam  = plainFilePath;
            req.plainInType   = CoreBrg.IO_FILE | CoreBrg.IO_BIN;
            return CoreBrg.g_VerifyPkcs7Sign(req).resultCert; 
        }

        public static String verifyFile(String signFilePath, String plainFilePath)    //plainFilePath可为null
        {
            var req = new garverex.esa.pri.model.req.global.VerifyPkcs7SignReq();
            // A null plaintext path switches to attached mode. plainInType still says file even
            // when no plaintext file is used.
            if (plainFilePath == null)
            {
                req.plainInParam = CoreBrg.PARAM_NOSET;
                req.verifyOption = CERT_IN_P7 | PLAIN_IN_P7;
            }
            else
            {
                req.plainInParam = plainFilePath;
                req.verifyOption = CERT_IN_P7 | PLAIN_IN_INPUT;
            }
            req.b64cert       = CoreBrg.PARAM_NOSET;
            req.plainInType   = CoreBrg.IO_FILE | CoreBrg.IO_BIN;
            // The signature itself is also read as binary from a file path.
            req.signInParam   = signFilePath;
            req.signInType    = CoreBrg.IO_FILE | CoreBrg.IO_BIN; 
            return CoreBrg.g_VerifyPkcs7Sign(req).resultCert;           
        }

        public static bool decrypt(String encFilePath, String decFilePath)
        {
            // Decrypts file to file, searching the configured default stores. The bridge's
            // response is not examined, so the method returns true whenever the call returns.
            if (CfgHolder.isSKFMode())
            {
     
                SkfDecPkcs7Req req = new SkfDecPkcs7Req();
                req.certStoreNames = CfgHolder.getDefSkfCertStoreNames();
                req.inType  = CoreBrg.IO_FILE | CoreBrg.IO_BIN;
                req.inParam = encFilePath;
                req.outType  = CoreBrg.IO_FILE | CoreBrg.IO_BIN;
                req.outParam = decFilePath;
                CoreBrg.skf_DecPkcs7(req);
            }
            else
            {
                var req   = new WinDecPkcs7Req();
                req.certStoreNames = CfgHolder.getDefWinCertStoreNames();
                req.inType  = CoreBrg.IO_FILE | CoreBrg.IO_BIN;
                req.inParam = encFilePath;
                req.outType  = CoreBrg.IO_FILE | CoreBrg.IO_BIN;
                req.outParam = decFilePath; 
                CoreBrg.win_DecPkcs7(req);             
            }
            return true;
        }
    }
}
