/*
 * Exercises the certificate-store library (InnerCertStoreInfo, Certificate, Csr) on the token
 * folder. It lists stores and certificates, builds PKCS#10 requests for a new key or for an
 * installed certificate's key, and installs sign and encryption certificates. Each test starts
 * from the key the fixture prepares, whose store is "Longmai", and adds what it needs through
 * PutSignCert, Token and TestPki, which issues certificates under its CA. Requests are parsed back
 * with BouncyCastle so that their subject and public key can be compared with what was issued. The
 * "token" collection keeps xUnit from running these tests at the same time as other tests on the
 * same key.
 */
using System;
using System.IO;
using System.Linq;
using garverex.esa.pri;
using garverex.esa.pub;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The certificate-store library as TopCertManager calls it, on a token folder of its own
    /// holding a key whose SKF store is "Longmai".
    /// </summary>
    [Collection("token")]
    public class CertStoreTests : TokenTest
    {
        /// <summary>A certificate from its base64, as TopCertManager makes one.</summary>
        private static Certificate Cert(X509Certificate cert)
        {
            // Used where install and genCsrWithOldKey take a Certificate rather than an
            // X509Certificate.
            return new Certificate(new InnerCertInfo(TestPki.B64(cert)));
        }

        private static Pkcs10CertificationRequest Request(Csr csr)
        {
            // Parses the request from its base64 text, the form the library hands back, so a
            // request that is not valid PKCS#10 fails the test here.
            return Request(csr.toBase64());
        }

        [Fact]
        public void ListsTheStoreOfTheInsertedKeyAndItsCertificates()
        {
            // The assertions expect exactly one store and one certificate, so the token folder
            // must hold nothing but this sign certificate at this point.
            X509Certificate cert = PutSignCert(true);
            Assert.Equal(new[] { "Longmai" }, InnerCertStoreInfo.listStore());
            Certificate listed = Assert.Single(new InnerCertStoreInfo("Longmai").listCert());
            Assert.Equal(TestPki.B64(cert), listed.toBase64());
            Assert.Equal(TestPki.Serial(cert), listed.serialNumber());
            // listAllCerts spans every store on the key, and here that is only Longmai, so it
            // holds the one certificate.
            Assert.Single(InnerCertStoreInfo.listAllCerts());
            // a store that is not on the key lists none of the key's certificates
            Assert.Throws<NullReferenceException>(() => new InnerCertStoreInfo("HSIC").listCert());

            // Deleting the folder is how the key is pulled out. With no key, both the store list
            // and the combined certificate list come back empty rather than throwing.
            Directory.Delete(dir, true);
            Assert.Empty(InnerCertStoreInfo.listStore());
            Assert.Empty(InnerCertStoreInfo.listAllCerts());
        }

        [Theory]
        [InlineData(GarverexAlg.SM2)]
        [InlineData(GarverexAlg.RSA)]
        public void NewKeyRequestHoldsTheSubject(GarverexAlg alg)
        {
            // For each algorithm the request must carry Subject unchanged and an EC public key
            // exactly when SM2 was asked for.
            Csr csr = new InnerCertStoreInfo("Longmai").genCsr(alg, Subject, InnerCertStoreInfo.MODE_NEWKEY);
            Pkcs10CertificationRequest request = Request(csr);
            Assert.Equal(Subject, request.GetCertificationRequestInfo().Subject.ToString());
            Assert.Equal(alg == GarverexAlg.SM2, request.GetPublicKey() is ECPublicKeyParameters);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OldKeyRequestCarriesTheInstalledCertificatesKey(bool sm2)
        {
            X509Certificate cert = PutSignCert(sm2);
            // A request built from an installed certificate must carry that certificate's public
            // key, for both SM2 and RSA, so renewal keeps the same key pair.
            Assert.Equal(cert.GetPublicKey(), Request(InnerCertStoreInfo.genCsrWithOldKey(Cert(cert))).GetPublicKey());
        }

        [Theory]
        [InlineData("Longmai")]
        [InlineData("HSIC")]
        public void InstallsTheSignCertificateIssuedForANewKeyRequest(String store)
        {
            // Both store names are tried. The provider entry in key.ini is set first so the key
            // reports the store the request is made in.
            Token.Set("provider", store);
            Csr csr = new InnerCertStoreInfo(store).genCsr(GarverexAlg.SM2, Subject, InnerCertStoreInfo.MODE_NEWKEY);
            Pkcs10CertificationRequest request = Request(csr);
            // TestPki acts as the CA here and issues a certificate for the public key taken from
            // the request.
            X509Certificate issued = TestPki.Issue(request.GetPublicKey(), Subject);

            // The P7b carries the CA certificate and the issued one. install must pick out the
            // issued sign certificate and return it, not the CA certificate.
            Certificate installed = InnerCertStoreInfo.install(TestPki.P7b(TestPki.CaCert, issued));
            Assert.Equal(TestPki.B64(issued), installed.toBase64());
            Assert.Equal(TestPki.B64(issued), Assert.Single(new InnerCertStoreInfo(store).listCert()).toBase64());
            Assert.Equal(TestPki.B64(issued), Assert.Single(InnerCertStoreInfo.listAllCerts()).toBase64());
            // the new key is now the certificate's key
            Assert.Equal(issued.GetPublicKey(), Request(InnerCertStoreInfo.genCsrWithOldKey(installed)).GetPublicKey());
        }

        [Fact]
        public void ACertificateForAnotherKeyIsNotInstalled()
        {
            // This certificate is issued for a freshly made key that no request created, so
            // install must refuse it and leave the key with no certificate at all.
            X509Certificate other = TestPki.Issue(TestPki.NewKeys(true).Public, Subject);
            Assert.ThrowsAny<Exception>(() => InnerCertStoreInfo.install(TestPki.P7b(other)));
            Assert.Empty(InnerCertStoreInfo.listAllCerts());
        }

        [Theory]
        [InlineData(true, "SM4")]
        [InlineData(false, "AES")]
        [InlineData(true, "DESede")]
        public void InstallsTheEncryptionCertificateWithTheServersKey(bool sm2, String cipher)
        {
            X509Certificate signCert = PutSignCert(sm2);
            AsymmetricCipherKeyPair encKeys = TestPki.NewKeys(sm2);
            X509Certificate encCert = TestPki.Issue(encKeys.Public, Subject);
            // ServerKeyText gives the server's key text for the encryption private key under the
            // named cipher. Each case pairs an algorithm family with SM4, AES or DESede, and the
            // text's ToString is what install receives.
            String keyText = TestPki.ServerKeyText(signCert, encKeys.Private, cipher).ToString();

            Certificate installed = InnerCertStoreInfo.install(Cert(signCert), Cert(encCert), keyText);
            Assert.Equal(TestPki.B64(encCert), installed.toBase64());
            // After install the store lists the sign certificate first and the encryption
            // certificate second; this assertion depends on that order.
            Assert.Equal(new[] { TestPki.B64(signCert), TestPki.B64(encCert) },
                         new InnerCertStoreInfo("Longmai").listCert().Select(c => c.toBase64()));
        }

        [Fact]
        public void EncryptionKeyTextWithoutCipherOrForAnotherKeyFails()
        {
            X509Certificate signCert = PutSignCert(true);
            AsymmetricCipherKeyPair encKeys = TestPki.NewKeys(true);
            Certificate encCert = Cert(TestPki.Issue(encKeys.Public, Subject));
            var keyText = TestPki.ServerKeyText(signCert, encKeys.Private, "SM4");
            String otherKeyText = TestPki.ServerKeyText(signCert, TestPki.NewKeys(true).Private, "SM4").ToString();
            // Removing userCipher leaves key text that names no cipher, and install is expected to
            // throw NullReferenceException for it.
            keyText.Remove("userCipher");

            Assert.Throws<NullReferenceException>(() => InnerCertStoreInfo.install(Cert(signCert), encCert, keyText.ToString()));
            // Key text holding a private key other than encCert's must also fail.
            Assert.ThrowsAny<Exception>(() => InnerCertStoreInfo.install(Cert(signCert), encCert, otherKeyText));
            // Neither failed install may leave the encryption certificate behind; only the sign
            // certificate from PutSignCert remains.
            Assert.Single(InnerCertStoreInfo.listAllCerts());
        }
    }
}
