/*
 * Works with one certificate store, which is either a Windows CSP or an SKF device. Every method
 * checks the global CfgHolder.isSKFMode() switch and then calls the matching SKF or Windows bridge
 * method on CoreBrg. An instance looks up a device by name once, in its constructor, and keeps
 * only that device's record; listCert, genCsr and name read that record later. The static members
 * need no device: they install certificates, list certificates across the configured default
 * stores, build a CSR that reuses an existing key, and list devices. Store names are native inside
 * this class and become aliases only when listStore returns them.
 */
using System;
using System.Collections.Generic;
using garverex.esa.pub;
using garverex.esa.pri.model.global;
using garverex.esa.pri.model.req.skf;
using garverex.esa.pri.model.resp.skf;
using garverex.esa.pri.model.req.win;
using garverex.esa.pri.model.resp.win;

namespace garverex.esa.pri
{
    class InnerCertStoreInfo
    {
        ///IHsm (IHsm/SKF/Windows 规范)中设置证书存储参数  
        public static readonly int MODE_NEWKEY = 0x00000001;
        public static readonly int MODE_OLDKEY = 0x00000002;
        public static readonly int MODE_NEWKEY_EMPTYDEV = 0x00000004;
        public static readonly int MODE_USERSEL = 0x00000008;

        /// <summary>
        /// These values are sent as keySpec. They equal the CryptoAPI key-spec numbers: 2 for a
        /// signature key and 1 for a key-exchange key.
        /// </summary>
        private static readonly int AT_SIGNATURE = 2;
        private static readonly int AT_EXCHANGE = 1;

        /// <summary>
        /// A successful lookup sets only the field for the mode that was active at construction,
        /// and a failed lookup leaves both null. Instance methods read the field for the mode
        /// active at call time.
        /// </summary>
        private JMCspDevInfo cspDevInfo;
        private JMSkfDevInfo skfDevInfo;

        public

        InnerCertStoreInfo(String storeName)
        {
            // The name may be an alias, because the lookup converts it to the native name before
            // comparing.
            setCspOrSkfDevInfoByStoreName(storeName);
        }

        public

        InnerCertStoreInfo(Certificate cert)
        {
            // The certificate is re-parsed from Base64 to reach its private-key info. The key's
            // provider name becomes the store this instance binds to, so a certificate whose key
            // lives in some CSP binds the instance to that CSP.
            InnerCertInfo x = new InnerCertInfo(cert.toBase64());
            String storeName = x.getJMCertInfo().priKeyInfo.providerName;
            setCspOrSkfDevInfoByStoreName(storeName);
        }

        private void setCspOrSkfDevInfoByStoreName(String storeName)
        {
            // The name is converted to native first because the device lists report native names.
            // The comparison is exact string equality, and the first device that matches is kept.
            storeName = garverex.esa.pri.CfgHolder.prov_alias_to_native(storeName);
            if (CfgHolder.isSKFMode())
            {
                JMSkfDevInfo[] skfDevs = listSkfDevInfo();
                foreach (JMSkfDevInfo skfDev in skfDevs)
                {
                    if (skfDev.name == storeName)
                    {
                        this.skfDevInfo = skfDev;
                        return; // 匹配
                    }
                }
            }
            else
            {
                JMCspDevInfo[] cspDevs = listCspDevInfo();
                foreach (JMCspDevInfo cspDev in cspDevs)
                {
                    if (cspDev.name == storeName)
                    {
                        this.cspDevInfo = cspDev;
                        return; // 匹配
                    }
                }
            }
            // When nothing matches, both device fields stay null and no error is raised here.
            return; // 没有匹配到 
        }

        public List<Certificate> listCert()
        {
            if (CfgHolder.isSKFMode())
            {
                return listSkfCert();
            }
            return listCspCert();
        }

        public List<Certificate> listCspCert()
        {
            // Each default Windows store is queried on its own, so every certificate can be tagged
            // with the store it came from.
            String[] storeNames = garverex.esa.pri.CfgHolder.getDefWinCertStoreNames();
            List<Certificate> ls = new List<Certificate>();
            foreach (String tmpStore in storeNames)
            {
                var req = new WinListCertsReq();
                req.certStoreNames = new String[] { tmpStore };
                req.needB64 = true;
                JMCertInfo[] certArr = CoreBrg.win_ListCerts(req).certArr;
                foreach (JMCertInfo cert in certArr)
                {
                    InnerCertInfo x = new InnerCertInfo(cert, tmpStore);
                    // A Windows store holds certificates from every provider. Only certificates
                    // whose private key belongs to this instance's CSP are kept, matched by exact
                    // name, and all others are skipped.
                    if (x.getJMCertInfo().priKeyInfo.providerName != cspDevInfo.name)
                    {
                        continue;
                    }
                    Certificate ctmp = new Certificate(x);
                    ls.Add(ctmp);
                }
            }
            return ls;
        }

        public List<Certificate> listSkfCert()
        {
            // Only this device's store, by the native name that the providerName test below matches.
            String[] storeNames = new String[] { skfDevInfo.name };
            List<Certificate> ls = new List<Certificate>();
            foreach (String tmpStore in storeNames)
            {
                var req = new SkfListCertsReq();
                req.certStoreName = tmpStore;
                req.needB64 = true;
                JMCertInfo[] certArr = CoreBrg.skf_ListCerts(req).certArr;
                foreach (JMCertInfo cert in certArr)
                {
                    InnerCertInfo x = new InnerCertInfo(cert, tmpStore);
                    // This is the same filter as the CSP path: a certificate whose key provider
                    // differs from the device name is dropped.
                    if (x.getJMCertInfo().priKeyInfo.providerName != tmpStore)
                    {
                        continue;
                    }
                    Certificate ctmp = new Certificate(x);
                    ls.Add(ctmp);
                }
            }
            return ls;
        }



        /// <summary>
        /// Creates a new key and CSR on this instance's device. Both branches leave the container
        /// name empty and take the hash algorithm from CfgHolder's default for the key algorithm.
        /// The SKF branch uses provider type 0 and a signature key. The CSP branch uses the
        /// provider type from the device record and chooses the key spec and option from the CSP
        /// name.
        /// </summary>
        public Csr genCsr(GarverexAlg pubKeyAlg, String subject, int mode)
        {
            JMCsrInfo jmCsrInfo;
            if (CfgHolder.isSKFMode())
            {
                SkfGenCsrReq req = new SkfGenCsrReq();
                req.mode      = mode;
                req.provName  = skfDevInfo.name;
                req.provType  = 0;
                req.keySpec   = AT_SIGNATURE;
                req.containerName = "";
                req.opation   = 0;
                req.keyAlg    = InnerUtil.GarverexAlg2CoreAlg(pubKeyAlg);
                req.hashAlg   = InnerUtil.GarverexAlg2CoreAlg(CfgHolder.getDefaultHashAlgForSign(pubKeyAlg));
                req.subject   = subject;
                jmCsrInfo = CoreBrg.skf_GenCsr(req).csrInfo;
            }
            else
            {
                WinGenCsrReq req = new WinGenCsrReq();
                // opation becomes 1 only for one CSP whose name matches a fixed string exactly;
                // every other CSP gets 0.
                int opation = 0;
                // 如果是 "iTrusChina Cryptographic Service Provider v1.0.0"，设置这个参数
                if (cspDevInfo.name == "iTrusChina Cryptographic Service Provider v1.0.0")
                {
                    opation = 1;
                }

                // IndexOf returning 0 means the name starts with "Microsoft ". Such CSPs get an
                // exchange key instead of a signature key.
                int keyType = AT_SIGNATURE;
                // 如果是系统的（虽然是专用证书），设为 AT_EXCHANGE
                if (cspDevInfo.name.IndexOf("Microsoft ") == 0)   
                {
                    keyType = AT_EXCHANGE;
                }
        
                req.mode      = MODE_NEWKEY;
                req.provName  = cspDevInfo.name;
                req.provType  = cspDevInfo.type;
                req.keySpec   = keyType;
                req.containerName = "";
                req.opation   = opation;
                req.keyAlg    = InnerUtil.GarverexAlg2CoreAlg(pubKeyAlg);                
                req.hashAlg   = InnerUtil.GarverexAlg2CoreAlg(CfgHolder.getDefaultHashAlgForSign(pubKeyAlg));
                req.subject   = subject;
                jmCsrInfo = CoreBrg.win_GenCsr(req).csrInfo;
            }
            return new Csr(new InnerCsrInfo(jmCsrInfo));
        }
        
 
        /// <summary>
        /// Returns the native device name, not the alias that listStore would return for the same
        /// device.
        /// </summary>
        public String name()
        {
            if (CfgHolder.isSKFMode())
            {
                return skfDevInfo.name;
            }
            return cspDevInfo.name; 
        }

        /// <summary>
        /// Installs a signed certificate from a PKCS#7 bundle together with its chain, saving the
        /// user certificate to the CSP. b64SignCert is PARAM_NOSET, so the P7 is the only
        /// certificate source.
        /// </summary>
        public static Certificate install(String p7b)
        {
            JMCertInfo certAndKeyInfo;
            String storeName = "";
            if (garverex.esa.pri.CfgHolder.isSKFMode())
            {
                SkfInstallSignCertReq req = new SkfInstallSignCertReq();
                req.b64SignCert    = CoreBrg.PARAM_NOSET;
                req.b64SignCertP7  = p7b;
                // The SKF path first tries one fixed store, and any exception from that call is
                // caught and discarded. If the response does not report a user certificate, the
                // request is sent again to a second fixed store. That retry is not wrapped, so an
                // exception from it reaches the caller.
                req.certStoreNames = new String[] { "Longmai" };
                req.installCertChain = true;
                req.saveUserCertToCSP = true;
                SkfInstallSignCertResp rsp = new SkfInstallSignCertResp();
                try
                {
                    rsp = CoreBrg.skf_InstallSignCert(req);
                } catch
                {

                }
                if (!rsp.hasUserCert)
                {
                    req.certStoreNames = new String[] { "HSIC" };
                    rsp = CoreBrg.skf_InstallSignCert(req);
                }
                certAndKeyInfo = rsp.certAndKeyInfo;
                // The store name comes from the provider that the response says holds the key, not
                // from either of the names that were tried.
                storeName = certAndKeyInfo.priKeyInfo.providerName;
            }
            else
            {
                // The Windows path always installs into the first configured default store and
                // tags the result with that store's name.
                storeName = garverex.esa.pri.CfgHolder.getDefWinCertStoreNames()[0];
                var req = new WinInstallSignCertReq();
                req.b64SignCert    = CoreBrg.PARAM_NOSET;
                req.b64SignCertP7  = p7b;
                req.certStoreName  = storeName;
                req.installCertChain = true;
                req.saveUserCertToCSP = true;
                certAndKeyInfo = CoreBrg.win_InstallSignCert(req).certAndKeyInfo;
            }
            return new Certificate(new InnerCertInfo(certAndKeyInfo, storeName)); 
        }

        // 对于Pure私钥证书导出的证书
        public static Certificate install(Certificate signCert)
        {
            // Follows the same store fallback as the P7 overload, but the certificate's own Base64
            // goes in the P7 field and the chain is not installed. In SKF mode storeName stays
            // empty. On Windows it is replaced after installation by the provider that holds the
            // key.
            JMCertInfo certAndKeyInfo;
            String storeName = "";
            if (garverex.esa.pri.CfgHolder.isSKFMode())
            {
                SkfInstallSignCertReq req = new SkfInstallSignCertReq();
                req.b64SignCert    = CoreBrg.PARAM_NOSET;
                req.b64SignCertP7  = signCert.toBase64();
                req.certStoreNames = new String[] { "Longmai" };
                req.installCertChain = false;
                req.saveUserCertToCSP = true;
                SkfInstallSignCertResp rsp = new SkfInstallSignCertResp();
                // Starting from false makes the code take the retry path when the first call
                // throws.
                rsp.hasUserCert = false;
                try
                {
                    rsp = CoreBrg.skf_InstallSignCert(req);
                } catch (Exception)
                {

                }
                if (!rsp.hasUserCert)
                {
                    req.certStoreNames = new String[] { "HSIC" };
                    rsp = CoreBrg.skf_InstallSignCert(req);                  
                }
                certAndKeyInfo = rsp.certAndKeyInfo;
            }
            else
            {
                storeName = garverex.esa.pri.CfgHolder.getDefWinCertStoreNames()[0]; 
                var req = new WinInstallSignCertReq();
                req.b64SignCert    = CoreBrg.PARAM_NOSET;
                req.b64SignCertP7  = signCert.toBase64();
                req.certStoreName  = storeName;
                req.installCertChain = false;
                req.saveUserCertToCSP = true;
                certAndKeyInfo     = CoreBrg.win_InstallSignCert(req).certAndKeyInfo;
                storeName = certAndKeyInfo.priKeyInfo.providerName;
            }
            return new Certificate(new InnerCertInfo(certAndKeyInfo, storeName));
        }

// 加密私钥并绑定证书 
public static Certificate install(Certificate signCert, Certificate encCert, String encPriKey)
{ 
	//先获取私钥保护的信息  
	Dictionary<String, String> ht = InnerUtil.parseEncPirKeyParam(encPriKey);
	// The parsed parameter map provides four values under fixed keys. TryGetValue leaves a value
	// null when its key is absent.
	String encSymKey;
	ht.TryGetValue("userSeal", out encSymKey); 
	String encPriKeyVal;
	ht.TryGetValue("encPrivateKeyUser", out encPriKeyVal); 
	String userIV; 
	ht.TryGetValue("userIV", out userIV); 
	String userCipher; 
	ht.TryGetValue("userCipher", out userCipher); 
	GarverexAlg symmAlg; 
	// The cipher name is matched case-insensitively through ToUpper. AES maps to AES, DESEDE and
	// DES both map to DES3, and SM4 maps to SM4. Any other name falls back to SM4.
	if (userCipher.ToUpper() == "AES")
	{ 
		symmAlg = GarverexAlg.AES; 
	} 
	else if (userCipher.ToUpper() == "DESEDE")
	{
		symmAlg = GarverexAlg.DES3;
    }
    else if (userCipher.ToUpper() == "DES")
    {
        symmAlg = GarverexAlg.DES3;
    }
    else if (userCipher.ToUpper() == "SM4")
    {
        symmAlg = GarverexAlg.SM4;
    }
    else
    {
        symmAlg = GarverexAlg.SM4; // 可能是PURE
    }

    // The sign certificate's key provider is the target store on the SKF path, where it is then
    // replaced by the provider that the install response reports. Both paths send gmmode true and
    // option 0.
    InnerCertInfo x = new InnerCertInfo(signCert.toBase64());
    JMCertInfo certAndKeyInfo;
    String storeName = x.getJMCertInfo().priKeyInfo.providerName;
    if (garverex.esa.pri.CfgHolder.isSKFMode())
    {
        SkfInstallEncCertReq req = new SkfInstallEncCertReq();
        req.b64SignCert = signCert.toBase64();
        req.b64EncCert  = encCert.toBase64();
        req.certStoreName = storeName;
        req.gmmode = true;
        req.option = 0;
        req.b64EncSymmKey = encSymKey;
        req.b64EncPrivateKey = encPriKeyVal;
        req.b64Iv = userIV;
        req.symmAlg = InnerUtil.GarverexAlg2CoreAlg(symmAlg);
        certAndKeyInfo = CoreBrg.skf_InstallEncCert(req).certAndKeyInfo;
        storeName = certAndKeyInfo.priKeyInfo.providerName;
    }
    else
    {
        // The Windows path does not use the provider name and targets the first configured default
        // store instead.
        storeName = garverex.esa.pri.CfgHolder.getDefWinCertStoreNames()[0]; 
        var req = new WinInstallEncCertReq(); 
        req.b64SignCert = signCert.toBase64(); 
        req.b64EncCert = encCert.toBase64(); 
        req.certStoreName = storeName; 
        req.gmmode = true; 
        req.option = 0; 
        req.b64EncSymmKey = encSymKey; 
        req.b64EncPrivateKey = encPriKeyVal; 
        req.b64Iv = userIV; 
        req.symmAlg = InnerUtil.GarverexAlg2CoreAlg(symmAlg);
        certAndKeyInfo = CoreBrg.win_InstallEncCert(req).certAndKeyInfo;
    }
    // The result is built from the returned certificate's Base64 alone, so, unlike the other
    // install overloads, it carries no store name.
    return new Certificate(new InnerCertInfo(certAndKeyInfo.cert.b64)); 
}

        /// <summary>
        /// Lists every certificate in every configured default store, without the provider filter
        /// that listCert applies.
        /// </summary>
        public static List<Certificate> listAllCerts()
        {
            List<Certificate> allCertList = new List<Certificate>();
            if (CfgHolder.isSKFMode())
            {
                String[] defSkfContainers = CfgHolder.getDefSkfCertStoreNames();
                foreach (String defSkfContainer in defSkfContainers)
                {
                    var req = new SkfListCertsReq();
                    req.certStoreName = defSkfContainer;
                    req.needB64       = true;
                    JMCertInfo[] certs;
                    // An SKF store whose listing throws is skipped, so one unreadable store does
                    // not stop the others. The Windows branch has no such catch.
                    try
                    {
                        certs = CoreBrg.skf_ListCerts(req).certArr;
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }
             
                    foreach (JMCertInfo certInfo in certs)
                    {
                        InnerCertInfo x = new InnerCertInfo(certInfo, defSkfContainer);
                        Certificate cert = new Certificate(x); 
                        allCertList.Add(cert);
                    }
                }       
            }
            else
            {
                String[] defWinContainers = CfgHolder.getDefWinCertStoreNames();
                foreach (String defWinContainer in defWinContainers)
                {
                    var req = new WinListCertsReq();
                    req.certStoreNames = new String[]{defWinContainer};
                    req.needB64       = true;
                    JMCertInfo[] certs = CoreBrg.win_ListCerts(req).certArr;
                    foreach (JMCertInfo certInfo in certs)
                    {
                        InnerCertInfo x = new InnerCertInfo(certInfo, defWinContainer);
                        Certificate cert = new Certificate(x);
                        allCertList.Add(cert);
                    }
                }               
            }
            return allCertList;
        }

        /// <summary>
        /// Builds a CSR for an existing key. The certificate's private-key info supplies the
        /// provider, the container and whether it is a signature key, which selects key spec 2 or
        /// 1. The key and hash algorithms come from the certificate's public-key algorithm. The
        /// subject is a fixed literal rather than the certificate's own subject.
        /// </summary>
        public static Csr genCsrWithOldKey(Certificate cert)
        {
            InnerCertInfo x = new InnerCertInfo(cert.toBase64());
            JMPrikeyinfo pki = x.getJMCertInfo().priKeyInfo;
            JMCsrInfo jmCsrInfo;
            if (CfgHolder.isSKFMode())
            {
                var req = new SkfGenCsrReq();
                req.mode          = MODE_OLDKEY;
                req.provName      = pki.providerName;
                req.provType      = 0;
                req.keySpec       = pki.isSignKey ? AT_SIGNATURE : AT_EXCHANGE;
                req.containerName = pki.containerName;
                req.opation       = 0;
                req.keyAlg        = InnerUtil.GarverexAlg2CoreAlg(cert.publicKeyAlg());
                req.hashAlg       = InnerUtil.GarverexAlg2CoreAlg(CfgHolder.getDefaultHashAlgForSign(cert.publicKeyAlg()));
                req.subject       = "subject";
                jmCsrInfo         = CoreBrg.skf_GenCsr(req).csrInfo;
            }
            else
            {
                var req = new WinGenCsrReq();
                req.mode          = MODE_OLDKEY;
                req.provName      = pki.providerName;
                req.provType      = (int)(pki.providerType);
                req.keySpec       = pki.isSignKey ? AT_SIGNATURE : AT_EXCHANGE;
                req.containerName = pki.containerName;
                req.opation       = 0;
                req.keyAlg        = InnerUtil.GarverexAlg2CoreAlg(cert.publicKeyAlg());
                req.hashAlg       = InnerUtil.GarverexAlg2CoreAlg(CfgHolder.getDefaultHashAlgForSign(cert.publicKeyAlg()));
                req.subject       = "subject";
                jmCsrInfo         = CoreBrg.win_GenCsr(req).csrInfo; 
            }
            return new Csr(new InnerCsrInfo(jmCsrInfo)); 
        }
        
        /// <summary>
        /// Device names are collected in native form and converted to aliases in a single call over
        /// the whole array.
        /// </summary>
        public static String[] listStore() 
        {
            List<String> ls = new List<String>();
            if (CfgHolder.isSKFMode())
            {
                JMSkfDevInfo[] skfDevs = listSkfDevInfo();
                foreach(JMSkfDevInfo skfDev in skfDevs)
                {
                    ls.Add(skfDev.name);
                }
            }
            else
            {
                JMCspDevInfo[] cspDevs = listCspDevInfo();
                foreach(JMCspDevInfo cspDev in cspDevs)
                {
                    ls.Add(cspDev.name);
                }
            }
            return garverex.esa.pri.CfgHolder.prov_native_to_alias(ls.ToArray());
        }
 
        /// <summary>
        /// Both device queries send the same mode value and leave the parameter unset. Their
        /// results feed the constructor's name lookup and listStore.
        /// </summary>
        public static JMCspDevInfo[] listCspDevInfo()
        {
            return CoreBrg.win_ListCsp(new WinListCspReq() { mode  = 1,
                                                             param = CoreBrg.PARAM_NOSET  }).cspDevInfos;
        }
 
        public static JMSkfDevInfo[] listSkfDevInfo()
        {
            return CoreBrg.skf_ListProv(new SkfListProvReq() { mode  = 1,
                                                               param = CoreBrg.PARAM_NOSET  }).skfDevInfos;
        }
 
    }
}
