/*
 * Drives TopCertManager, the layer the certificate-centre pages call, against the token folder. It
 * covers reading the installed certificate, making renewal and new-key requests, and installing
 * sign and encryption certificates, with each result checked against TestPki or against the key
 * reader. On failure TopCertManager answers an empty string or false instead of throwing, and
 * these assertions rely on that. A second class checks that HttpHelper turns a refused connection
 * into a "Network error" text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ClientTool;
using ClientTool.Helper;
using garverex.esa.pri;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The certificate centre's requests and installs, through TopCertManager as its pages call it.
    /// </summary>
    [Collection("token")]
    public class CertCenterTests : TokenTest
    {
        [Fact]
        public void RenewalRequestIsMadeWithTheKeysCertificateKey()
        {
            X509Certificate cert = PutSignCert(true);

            // The bool picks the sign certificate (true) or the encryption certificate (false).
            // With only a sign certificate on the key, the encryption side answers an empty
            // string.
            Assert.Equal(TestPki.B64(cert), TopCertManager.toBase64(true));
            Assert.Equal(TestPki.Serial(cert), TopCertManager.serialNumber(true));
            Assert.Equal("", TopCertManager.toBase64(false));
            Assert.Equal(cert.GetPublicKey(), Request(TopCertManager.GenCsrByCert(true)).GetPublicKey());
        }

        [Fact]
        public void KeyWithoutCertificateGetsANewKeyRequest()
        {
            // With no certificate on the key, each reader answers an empty string. GenCsrByCert
            // has no key to renew, so it also answers an empty string.
            Assert.Equal("", TopCertManager.toBase64());
            Assert.Equal("", TopCertManager.serialNumber());
            Assert.Equal("", TopCertManager.GenCsrByCert());
            // A new-key request is made only in the store the key reports, which is Longmai;
            // asking in another store answers an empty string.
            Request(TopCertManager.GenCsr("Longmai"));
            Assert.Equal("", TopCertManager.GenCsr("HSIC"));
        }

        [Fact]
        public void InstalledCertificatesAreWhatTheKeyReaderShows()
        {
            X509Certificate signCert = TestPki.Issue(Request(TopCertManager.GenCsr("Longmai")).GetPublicKey(), Subject);
            AsymmetricCipherKeyPair encKeys = TestPki.NewKeys(true);
            X509Certificate encCert = TestPki.Issue(encKeys.Public, Subject);

            // The sign certificate was issued for the key of a fresh GenCsr request, so
            // InstallSignCert accepts it. The encryption certificate arrives with its private key
            // as server key text.
            Assert.True(TopCertManager.InstallSignCert(TestPki.P7b(TestPki.CaCert, signCert)));
            Assert.True(TopCertManager.InstallEncCert(TestPki.B64(signCert), TestPki.B64(encCert), TestPki.ServerKeyText(signCert, encKeys.Private, "SM4").ToString()));

            // Closing and reopening makes KeyManager read the key again, so the serial numbers
            // below come from what the installs wrote and not from any earlier state.
            KeyManager.Instance.CloseDevice();
            Assert.Equal(0u, KeyManager.Instance.OpenDevice());
            Assert.Equal(TestPki.Serial(signCert), KeyManager.Instance.KeyReader.GetCASerialNumber(true));
            Assert.Equal(TestPki.Serial(encCert), KeyManager.Instance.KeyReader.GetCASerialNumber(false));
            Assert.Equal(TestPki.Serial(encCert), TopCertManager.serialNumber(false));
            KeyManager.Instance.CloseDevice();
        }

        [Fact]
        public void InstallsForAnotherKeyAnswerFalseAndInstallNothing()
        {
            X509Certificate signCert = TestPki.Issue(Request(TopCertManager.GenCsr("Longmai")).GetPublicKey(), Subject);
            X509Certificate encCert = TestPki.Issue(TestPki.NewKeys(true).Public, Subject);

            // A P7b whose certificate belongs to another key is refused, and toBase64 stays empty,
            // which shows nothing was written.
            Assert.False(TopCertManager.InstallSignCert(TestPki.P7b(encCert)));
            Assert.Equal("", TopCertManager.toBase64());
            Assert.True(TopCertManager.InstallSignCert(TestPki.P7b(signCert)));
            // Key text for a private key other than encCert's makes InstallEncCert answer false
            // and leaves no encryption certificate on the key.
            Assert.False(TopCertManager.InstallEncCert(TestPki.B64(signCert), TestPki.B64(encCert), TestPki.ServerKeyText(signCert, TestPki.NewKeys(true).Private, "SM4").ToString()));
            Assert.Equal("", TopCertManager.toBase64(false));
        }
    }

    public class HttpHelperTests
    {
        [Fact]
        public void AnswersNetworkErrorWhereNothingListens()
        {
            // Binding port 0 lets the system pick a free port. Stopping the listener at once
            // leaves a port that refuses connections, so both the GET and the POST must yield text
            // containing "Network error".
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            String url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/queryCert?";
            listener.Stop();

            Assert.Contains("Network error", HttpHelper.GetDataGetHtml(url));
            Assert.Contains("Network error", HttpHelper.PostDataGetHtml(url, "{}", true));
        }
    }
}
