using System;
using System.Security.Cryptography.X509Certificates;
using garverex.esa.pri;

namespace garverex.esa.pub
{
    /// <summary>
    /// One certificate, with where its private key lives when the core found it.
    /// </summary>
    public class Certificate
    {
        /// <summary>
        /// id-ecPublicKey: the keys' only elliptic curve is SM2's.
        /// </summary>
        private static readonly String OID_EC_PUBLIC_KEY = "1.2.840.10045.2.1";

        private InnerCertInfo innerCertInfo;

        internal Certificate(InnerCertInfo innerCertInfo)
        {
            this.innerCertInfo = innerCertInfo;
        }

        public String toBase64()
        {
            return innerCertInfo.getJMCertInfo().cert.b64;
        }

        public GarverexAlg publicKeyAlg()
        {
            return parse().GetKeyAlgorithm() == OID_EC_PUBLIC_KEY ? GarverexAlg.SM2 : GarverexAlg.RSA;
        }

        /// <summary>
        /// The serial number in hex, as the certificate shows it.
        /// </summary>
        public String serialNumber()
        {
            return parse().GetSerialNumberString();
        }

        private X509Certificate parse()
        {
            return new X509Certificate(InnerUtil.b64Dec(toBase64()));
        }
    }
}
