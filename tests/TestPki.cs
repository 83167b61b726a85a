using System;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

namespace Security.Tests
{
    /// <summary>
    /// Test certificates made in code, as the CA and its server would: an SM2 test CA issues
    /// certificates for given keys, sends them as a P7B, and sends encryption keys encrypted to the
    /// user's sign certificate.
    /// </summary>
    internal static class TestPki
    {
        private static readonly SecureRandom random = new SecureRandom();
        private static readonly AsymmetricCipherKeyPair caKeys = NewKeys(true);
        public static readonly X509Certificate CaCert = Issue(caKeys.Public, "CN=Test CA,C=CN");

        public static AsymmetricCipherKeyPair NewKeys(bool sm2)
        {
            IAsymmetricCipherKeyPairGenerator gen = GeneratorUtilities.GetKeyPairGenerator(sm2 ? "EC" : "RSA");
            gen.Init(sm2 ? new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, random)
                         : new KeyGenerationParameters(random, 2048));
            return gen.GenerateKeyPair();
        }

        public static X509Certificate Issue(AsymmetricKeyParameter publicKey, String subject)
        {
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            gen.SetIssuerDN(new X509Name("CN=Test CA,C=CN"));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(publicKey);
            return gen.Generate(new Asn1SignatureFactory("SM3WITHSM2", caKeys.Private, random));
        }

        public static String B64(X509Certificate cert)
        {
            return Convert.ToBase64String(cert.GetEncoded());
        }

        /// <summary>The serial number in upper-case hex, byte by byte as the certificate holds it.</summary>
        public static String Serial(X509Certificate cert)
        {
            return Hex.ToHexString(cert.SerialNumber.ToByteArray()).ToUpper();
        }

        /// <summary>A degenerate CMS SignedData holding only the certificates.</summary>
        public static String P7b(params X509Certificate[] certs)
        {
            var gen = new CmsSignedDataGenerator();
            gen.AddCertificates(CollectionUtilities.CreateStore(certs));
            return Convert.ToBase64String(gen.Generate(new CmsProcessableByteArray(new byte[0])).GetEncoded());
        }

        /// <summary>
        /// The server's encrypted-key text: a symmetric key encrypted to the sign certificate's key
        /// (SM2 C1C3C2 or RSA PKCS#1 v1.5), and the PKCS#8 encryption key under it (CBC, PKCS#7 padding).
        /// </summary>
        public static JObject ServerKeyText(X509Certificate signCert, AsymmetricKeyParameter encKey, String cipherName)
        {
            byte[] symmKey = SecureRandom.GetNextBytes(random, cipherName == "DESede" ? 24 : 16);
            byte[] iv = SecureRandom.GetNextBytes(random, cipherName == "DESede" ? 8 : 16);
            IBufferedCipher cipher = CipherUtilities.GetCipher(cipherName + "/CBC/PKCS7PADDING");
            cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter(cipherName, symmKey), iv));
            byte[] encPrivateKey = cipher.DoFinal(PrivateKeyInfoFactory.CreatePrivateKeyInfo(encKey).GetDerEncoded());
            return new JObject
            {
                ["userSeal"] = Convert.ToBase64String(EncryptTo(signCert.GetPublicKey(), symmKey)),
                ["encPrivateKeyUser"] = Convert.ToBase64String(encPrivateKey),
                ["userIV"] = Convert.ToBase64String(iv),
                ["userCipher"] = cipherName
            };
        }

        private static byte[] EncryptTo(AsymmetricKeyParameter publicKey, byte[] data)
        {
            if (publicKey is ECPublicKeyParameters)
            {
                var sm2 = new SM2Engine(SM2Engine.Mode.C1C3C2);
                sm2.Init(true, new ParametersWithRandom(publicKey, random));
                return sm2.ProcessBlock(data, 0, data.Length);
            }
            var rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(true, new ParametersWithRandom(publicKey, random));
            return rsa.ProcessBlock(data, 0, data.Length);
        }
    }
}
