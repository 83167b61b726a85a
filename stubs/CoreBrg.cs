// STAND-IN: the vendor's native crypto core, which the library reaches through CoreBrg: key
// stores on USB keys (SKF providers) and Windows CSPs, their certificates, certificate requests,
// and installing sign and encryption certificates. This stand-in works with BouncyCastle on the
// token folder (Token.cs): the key's one SKF provider (key.ini "provider") is its one store, and a
// Windows CSP of the same name reaches the same key. Input is read as base64 messages only.
using System;
using System.Collections.Generic;
using System.Linq;
using garverex.esa.pri.model.global;
using garverex.esa.pri.model.req.global;
using garverex.esa.pri.model.req.skf;
using garverex.esa.pri.model.req.win;
using garverex.esa.pri.model.resp.global;
using garverex.esa.pri.model.resp.skf;
using garverex.esa.pri.model.resp.win;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace garverex.esa.pri
{
    internal static class CoreBrg
    {
        public const String PARAM_NOSET = null;
        public const int IO_MSG = 0x0001;
        public const int IO_B64 = 0x0100;

        /// <summary>Algorithm ids (this stand-in's own values).</summary>
        public const int ALG_AES = 0x0101;
        public const int ALG_DES3 = 0x0102;
        public const int ALG_SM4 = 0x0103;
        public const int ALG_RSA = 0x0201;
        public const int ALG_SM2 = 0x0202;
        public const int ALG_SHA1 = 0x0301;
        public const int ALG_SHA256 = 0x0302;
        public const int ALG_SM3 = 0x0303;

        /// <summary>BouncyCastle's names of the algorithm ids.</summary>
        private static readonly Dictionary<int, String> algNames = new Dictionary<int, String>
        {
            { ALG_AES, "AES" }, { ALG_DES3, "DESede" }, { ALG_SM4, "SM4" }, { ALG_RSA, "RSA" },
            { ALG_SM2, "SM2" }, { ALG_SHA1, "SHA1" }, { ALG_SHA256, "SHA256" }, { ALG_SM3, "SM3" }
        };

        private static readonly SecureRandom random = new SecureRandom();

        public static SkfListProvResp skf_ListProv(SkfListProvReq req)
        {
            return new SkfListProvResp { skfDevInfos = stores().Select(s => new JMSkfDevInfo { name = s }).ToArray() };
        }

        public static WinListCspResp win_ListCsp(WinListCspReq req)
        {
            return new WinListCspResp { cspDevInfos = stores().Select(s => new JMCspDevInfo { name = s }).ToArray() };
        }

        public static SkfListCertsResp skf_ListCerts(SkfListCertsReq req)
        {
            store(req.certStoreName);
            return new SkfListCertsResp { certArr = tokenCerts() };
        }

        /// <summary>The personal store (MY) shows the certificates of the key in the CSP.</summary>
        public static WinListCertsResp win_ListCerts(WinListCertsReq req)
        {
            return new WinListCertsResp { certArr = req.certStoreNames.Contains("MY") ? tokenCerts() : new JMCertInfo[0] };
        }

        public static ParseCertResp g_ParseCert(ParseCertReq req)
        {
            return new ParseCertResp { certInfo = certInfo(parseCert(req.inParam)) };
        }

        public static SkfGenCsrResp skf_GenCsr(SkfGenCsrReq req)
        {
            return new SkfGenCsrResp { csrInfo = genCsr(req) };
        }

        public static WinGenCsrResp win_GenCsr(WinGenCsrReq req)
        {
            return new WinGenCsrResp { csrInfo = genCsr(req) };
        }

        public static SkfInstallSignCertResp skf_InstallSignCert(SkfInstallSignCertReq req)
        {
            JMCertInfo info = installSign(req.certStoreNames, req.b64SignCertP7, req.installCertChain);
            return new SkfInstallSignCertResp { hasUserCert = info != null, certAndKeyInfo = info };
        }

        /// <summary>The certificate goes to the store of the CSP that holds its key.</summary>
        public static WinInstallSignCertResp win_InstallSignCert(WinInstallSignCertReq req)
        {
            return new WinInstallSignCertResp { certAndKeyInfo = installSign(stores(), req.b64SignCertP7, req.installCertChain) };
        }

        public static SkfInstallEncCertResp skf_InstallEncCert(SkfInstallEncCertReq req)
        {
            store(req.certStoreName);
            return new SkfInstallEncCertResp { certAndKeyInfo = installEnc(req) };
        }

        public static WinInstallEncCertResp win_InstallEncCert(WinInstallEncCertReq req)
        {
            return new WinInstallEncCertResp { certAndKeyInfo = installEnc(req) };
        }

        /// <summary>The stores on the key: its one provider while it is inserted.</summary>
        private static String[] stores()
        {
            return Token.Present ? new String[] { Token.Get("provider") } : new String[0];
        }

        private static void store(String name)
        {
            if (!stores().Contains(name))
            {
                throw new Exception("store " + name + " is not on the key");
            }
        }

        private static JMCertInfo[] tokenCerts()
        {
            return new String[] { "sign.cer", "enc.cer" }.Select(tokenCert).Where(c => c != null).Select(certInfo).ToArray();
        }

        /// <summary>
        /// The certificate and where its private key lives: in the key's container when a
        /// certificate there has its public key; null when nowhere.
        /// </summary>
        private static JMCertInfo certInfo(X509Certificate cert)
        {
            String file = new String[] { "sign.cer", "enc.cer" }
                .FirstOrDefault(f => cert.GetPublicKey().Equals(tokenCert(f)?.GetPublicKey()));
            var info = new JMCertInfo { cert = new JMCert { b64 = InnerUtil.b64Enc(cert.GetEncoded()) } };
            if (file != null)
            {
                info.priKeyInfo = new JMPrikeyinfo { providerName = Token.Get("provider"),
                                                     containerName = Token.Get("container"),
                                                     isSignKey = file == "sign.cer" };
            }
            return info;
        }

        /// <summary>
        /// A PKCS#10 request. MODE_OLDKEY signs with the key of the named container, its sign key for
        /// key spec 2 (AT_SIGNATURE), else its encryption key, and asks for the subject of that key's
        /// certificate (the library sends a placeholder); any other mode makes a new key pair, kept as
        /// newsign.key until its certificate is installed.
        /// </summary>
        private static JMCsrInfo genCsr(SkfGenCsrReq req)
        {
            store(req.provName);
            AsymmetricKeyParameter priKey;
            X509Name dn;
            if (req.mode == InnerCertStoreInfo.MODE_OLDKEY)
            {
                if (req.containerName != Token.Get("container"))
                {
                    throw new Exception("container " + req.containerName + " is not on the key");
                }
                String file = req.keySpec == 2 ? "sign" : "enc";
                priKey = need(tokenKey(file + ".key"), file + ".key");
                dn = need(tokenCert(file + ".cer"), file + ".cer").SubjectDN;
            }
            else
            {
                priKey = newKey(req.keyAlg);
                Token.Write("newsign.key", PrivateKeyInfoFactory.CreatePrivateKeyInfo(priKey).GetDerEncoded());
                dn = new X509Name(req.subject);
            }
            var signer = new Asn1SignatureFactory(algNames[req.hashAlg] + "WITH" + algNames[req.keyAlg], priKey, random);
            var csr = new Pkcs10CertificationRequest(signer, dn, publicOf(priKey), null);
            return new JMCsrInfo { subject = new JMDn { winDn = dn.ToString() }, b64 = InnerUtil.b64Enc(csr.GetEncoded()) };
        }

        /// <summary>SM2 on curve sm2p256v1, or RSA 2048.</summary>
        private static AsymmetricKeyParameter newKey(int keyAlg)
        {
            IAsymmetricCipherKeyPairGenerator gen;
            if (keyAlg == ALG_SM2)
            {
                gen = new ECKeyPairGenerator();
                gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, random));
            }
            else
            {
                gen = new RsaKeyPairGenerator();
                gen.Init(new KeyGenerationParameters(random, 2048));
            }
            return gen.GenerateKeyPair().Private;
        }

        /// <summary>
        /// Installs the user certificate of a P7B (or of one base64 certificate): the one whose
        /// public key is that of sign.key or newsign.key (a new key then becomes sign.key); the others
        /// are kept as chain*.cer. Null when the key's store is not asked for or no key matches.
        /// </summary>
        private static JMCertInfo installSign(String[] storeNames, String b64, bool installChain)
        {
            if (!stores().Intersect(storeNames).Any())
            {
                return null;
            }
            IList<X509Certificate> certs = new X509CertificateParser().ReadCertificates(InnerUtil.b64Dec(b64));
            String[] keyFiles = { "sign.key", "newsign.key" };
            foreach (X509Certificate cert in certs)
            {
                String file = keyFiles.FirstOrDefault(f =>
                {
                    AsymmetricKeyParameter key = tokenKey(f);
                    return key != null && publicOf(key).Equals(cert.GetPublicKey());
                });
                if (file == null)
                {
                    continue;
                }
                if (file == "newsign.key")
                {
                    Token.Write("sign.key", Token.Read(file));
                    Token.Delete(file);
                }
                Token.Write("sign.cer", cert.GetEncoded());
                X509Certificate[] chain = certs.Where(c => c != cert).ToArray();
                for (int i = 0; installChain && i < chain.Length; i++)
                {
                    Token.Write("chain" + i + ".cer", chain[i].GetEncoded());
                }
                return certInfo(cert);
            }
            return null;
        }

        /// <summary>
        /// Installs an encryption certificate with its private key as the server sends it: the
        /// symmetric key encrypted to the sign key (RSA PKCS#1 v1.5, or SM2 C1C3C2), the PKCS#8 key
        /// under it (CBC, PKCS#7 padding).
        /// </summary>
        private static JMCertInfo installEnc(SkfInstallEncCertReq req)
        {
            AsymmetricKeyParameter signKey = need(tokenKey("sign.key"), "sign.key");
            byte[] encSymmKey = InnerUtil.b64Dec(req.b64EncSymmKey);
            byte[] symmKey;
            if (signKey is ECPrivateKeyParameters)
            {
                var sm2 = new SM2Engine(SM2Engine.Mode.C1C3C2);
                sm2.Init(false, signKey);
                symmKey = sm2.ProcessBlock(encSymmKey, 0, encSymmKey.Length);
            }
            else
            {
                var rsa = new Pkcs1Encoding(new RsaEngine());
                rsa.Init(false, signKey);
                symmKey = rsa.ProcessBlock(encSymmKey, 0, encSymmKey.Length);
            }
            String symmAlg = algNames[req.symmAlg];
            IBufferedCipher cipher = CipherUtilities.GetCipher(symmAlg + "/CBC/PKCS7PADDING");
            KeyParameter symmKeyParam = ParameterUtilities.CreateKeyParameter(symmAlg, symmKey);
            cipher.Init(false, new ParametersWithIV(symmKeyParam, InnerUtil.b64Dec(req.b64Iv)));
            byte[] encKey = cipher.DoFinal(InnerUtil.b64Dec(req.b64EncPrivateKey));
            X509Certificate encCert = parseCert(req.b64EncCert);
            if (!publicOf(PrivateKeyFactory.CreateKey(encKey)).Equals(encCert.GetPublicKey()))
            {
                throw new Exception("the encryption key does not match the encryption certificate");
            }
            Token.Write("enc.key", encKey);
            Token.Write("enc.cer", encCert.GetEncoded());
            return certInfo(encCert);
        }

        private static AsymmetricKeyParameter publicOf(AsymmetricKeyParameter priKey)
        {
            var ec = priKey as ECPrivateKeyParameters;
            if (ec != null)
            {
                return new ECPublicKeyParameters(ec.AlgorithmName, ec.Parameters.G.Multiply(ec.D).Normalize(), ec.Parameters);
            }
            var rsa = (RsaPrivateCrtKeyParameters)priKey;
            return new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
        }

        private static X509Certificate parseCert(String b64)
        {
            return new X509CertificateParser().ReadCertificate(InnerUtil.b64Dec(b64));
        }

        private static X509Certificate tokenCert(String file)
        {
            byte[] der = Token.Read(file);
            return der == null ? null : new X509CertificateParser().ReadCertificate(der);
        }

        private static AsymmetricKeyParameter tokenKey(String file)
        {
            byte[] der = Token.Read(file);
            return der == null ? null : PrivateKeyFactory.CreateKey(der);
        }

        private static T need<T>(T onKey, String file) where T : class
        {
            if (onKey == null)
            {
                throw new Exception(file + " is not on the key");
            }
            return onKey;
        }
    }
}
