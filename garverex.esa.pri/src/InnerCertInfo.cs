using System;
using garverex.esa.pri.model.global;
using garverex.esa.pri.model.req.global;

namespace garverex.esa.pri
{
    /// <summary>
    /// One certificate as the core knows it: its base64 and where its private key lives.
    /// </summary>
    class InnerCertInfo
    {
        private JMCertInfo jmCertInfo;

        /// <summary>
        /// Asks the core to read the certificate and find its private key; priKeyInfo is null when
        /// no store holds it.
        /// </summary>
        public InnerCertInfo(String b64)
        {
            var req = new ParseCertReq();
            req.inType  = CoreBrg.IO_MSG | CoreBrg.IO_B64;
            req.inParam = b64;
            jmCertInfo = CoreBrg.g_ParseCert(req).certInfo;
        }

        /// <summary>
        /// A certificate as a store listed or installed it; its priKeyInfo already names that store,
        /// so storeName is not kept.
        /// </summary>
        public InnerCertInfo(JMCertInfo jmCertInfo, String storeName)
        {
            this.jmCertInfo = jmCertInfo;
        }

        public JMCertInfo getJMCertInfo()
        {
            return jmCertInfo;
        }
    }
}
