using System;

namespace garverex.esa.pri.model.global
{
    /// <summary>A Windows CSP.</summary>
    public class JMCspDevInfo
    {
        public String name;
        public int type;
    }

    /// <summary>An SKF provider (store) on a USB key.</summary>
    public class JMSkfDevInfo
    {
        public String name;
    }

    /// <summary>A certificate's encoding.</summary>
    public class JMCert
    {
        public String b64;
    }

    /// <summary>A certificate and where its private key lives (null when nowhere known).</summary>
    public class JMCertInfo
    {
        public JMCert cert;
        public JMPrikeyinfo priKeyInfo;
    }

    /// <summary>Where a private key lives: provider (store), container, and sign or exchange key.</summary>
    public class JMPrikeyinfo
    {
        public String providerName;
        public long providerType;
        public String containerName;
        public bool isSignKey;
    }

    /// <summary>A distinguished name.</summary>
    public class JMDn
    {
        public String winDn;
    }

    /// <summary>A certificate request: its subject and base64 (PKCS#10).</summary>
    public class JMCsrInfo
    {
        public JMDn subject;
        public String b64;
    }
}
