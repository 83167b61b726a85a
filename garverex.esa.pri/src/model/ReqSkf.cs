/*
 * Request shapes for the core's SKF calls: listing providers and certificates, making a
 * certificate request, and installing sign and encryption certificates. The Windows requests for
 * CSR generation and encryption installs inherit these classes.
 */
using System;

namespace garverex.esa.pri.model.req.skf
{
    public class SkfListProvReq
    {
        public int mode;
        public String param;
    }

    public class SkfListCertsReq
    {
        public String certStoreName;
        public bool needB64;
    }

    public class SkfGenCsrReq
    {
        public int mode;
        public String provName;
        public int provType;
        public int keySpec;
        public String containerName;
        public int opation;
        public int keyAlg;
        public int hashAlg;
        public String subject;
    }

    public class SkfInstallSignCertReq
    {
        public String b64SignCert;
        public String b64SignCertP7;
        public String[] certStoreNames;
        public bool installCertChain;
        public bool saveUserCertToCSP;
    }

    public class SkfInstallEncCertReq
    {
        public String b64SignCert;
        public String b64EncCert;
        public String certStoreName;
        public bool gmmode;
        public int option;
        public String b64EncSymmKey;
        public String b64EncPrivateKey;
        public String b64Iv;
        public int symmAlg;
    }
}
