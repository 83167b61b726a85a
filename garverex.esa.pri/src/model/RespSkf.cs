/*
 * Response shapes for the core's SKF calls. The Windows responses for certificate listing, CSR
 * generation and encryption installs inherit three of these classes.
 */
using garverex.esa.pri.model.global;

namespace garverex.esa.pri.model.resp.skf
{
    public class SkfListProvResp
    {
        public JMSkfDevInfo[] skfDevInfos;
    }

    public class SkfListCertsResp
    {
        public JMCertInfo[] certArr;
    }

    public class SkfGenCsrResp
    {
        public JMCsrInfo csrInfo;
    }

    /// <summary>hasUserCert: whether a store asked for took the user certificate.</summary>
    public class SkfInstallSignCertResp
    {
        public bool hasUserCert;
        public JMCertInfo certAndKeyInfo;
    }

    public class SkfInstallEncCertResp
    {
        public JMCertInfo certAndKeyInfo;
    }
}
