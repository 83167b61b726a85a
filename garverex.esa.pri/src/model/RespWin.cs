using garverex.esa.pri.model.global;
using garverex.esa.pri.model.resp.skf;

namespace garverex.esa.pri.model.resp.win
{
    public class WinListCspResp
    {
        public JMCspDevInfo[] cspDevInfos;
    }

    /// <summary>The same fields as the SKF response.</summary>
    public class WinListCertsResp : SkfListCertsResp
    {
    }

    /// <summary>The same fields as the SKF response.</summary>
    public class WinGenCsrResp : SkfGenCsrResp
    {
    }

    public class WinInstallSignCertResp
    {
        public JMCertInfo certAndKeyInfo;
    }

    /// <summary>The same fields as the SKF response.</summary>
    public class WinInstallEncCertResp : SkfInstallEncCertResp
    {
    }
}
