using System;
using garverex.esa.pri.model.req.skf;

namespace garverex.esa.pri.model.req.win
{
    /// <summary>The same fields as the SKF request.</summary>
    public class WinListCspReq : SkfListProvReq
    {
    }

    public class WinListCertsReq
    {
        public String[] certStoreNames;
        public bool needB64;
    }

    /// <summary>The same fields as the SKF request.</summary>
    public class WinGenCsrReq : SkfGenCsrReq
    {
    }

    public class WinInstallSignCertReq
    {
        public String b64SignCert;
        public String b64SignCertP7;
        public String certStoreName;
        public bool installCertChain;
        public bool saveUserCertToCSP;
    }

    /// <summary>The same fields as the SKF request.</summary>
    public class WinInstallEncCertReq : SkfInstallEncCertReq
    {
    }
}
