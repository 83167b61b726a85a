/*
 * Tests KeyManager and its KeyReader, as the information page and the PIN windows call them, on
 * the token folder. It covers opening and closing the device, reading names and certificate
 * fields, and verifying, locking and unblocking the user PIN. The constructor writes the label,
 * serial and both PINs into key.ini before each test. Open closes any open device first, so each
 * test reads the key as it now stands. Tests that open the device close it again at the end,
 * because KeyManager.Instance is one shared object.
 */
using System;
using System.IO;
using System.Text;
using ClientTool;
using garverex.esa.pri;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The key reader as the information page and the PIN windows use it, on the token stand-in.
    /// </summary>
    [Collection("token")]
    public class KeyTests : TokenTest
    {
        public KeyTests()
        {
            // The reader's name and ID and the PIN checks below are compared with these values.
            Token.Set("label", "测试Key");
            Token.Set("serial", "SN0001");
            Token.Set("userPin", "111111");
            Token.Set("adminPin", "888888");
        }

        private static KeyReaderBase Open()
        {
            // Closing first drops any reader left from an earlier test, so OpenDevice reads
            // key.ini and the certificate files afresh; 0 means it opened.
            KeyManager.Instance.CloseDevice();
            Assert.Equal(0u, KeyManager.Instance.OpenDevice());
            return KeyManager.Instance.KeyReader;
        }

        private static bool Verify(string pin, out uint retry)
        {
            // Setting 99 before the call means the assertions see the retry count VerifyPIN wrote,
            // not a leftover value.
            retry = 99;
            return KeyManager.Instance.VerifyPIN(1, new StringBuilder(pin), ref retry);
        }

        [Fact]
        public void ReaderShowsTheSignAndTheEncryptionCertificate()
        {
            X509Certificate sign = PutSignCert(true);
            // The encryption certificate gets its own subject so each field read with false can be
            // told apart from the sign certificate's.
            X509Certificate enc = TestPki.Issue(TestPki.NewKeys(true).Public, "CN=李四,OU=财务部,O=加密单位,L=海淀,ST=北京,C=CN");
            Token.Write("enc.cer", enc.GetEncoded());

            KeyReaderBase reader = Open();

            Assert.True(KeyManager.Instance.IsDeviceState());
            Assert.True(KeyManager.Instance.IsCerList());
            Assert.Equal("测试Key", reader.GetDeviceName());
            Assert.Equal("SN0001", reader.GetDeviceID());
            Assert.Equal(ClientTool.VO.KeyEmum.Longmai, KeyManager.Instance.GetKeyType());
            Assert.Equal(TestPki.Serial(sign), reader.GetCASerialNumber(true));
            Assert.Equal("张三", reader.GetCN(true));
            Assert.Equal("测试单位", reader.GetO());
            Assert.Equal("Test CA", reader.GetIssuer(true));
            // The reader returns times as local-time text that Convert.ToDateTime parses, so it is
            // compared with the certificate's UTC NotAfter converted to local time.
            Assert.Equal(sign.NotAfter.ToLocalTime(), Convert.ToDateTime(reader.GetEndTime(true)));
            Assert.Equal(TestPki.Serial(enc), reader.GetCASerialNumber(false));
            Assert.Equal("李四", reader.GetCAName(false));
            Assert.Equal("财务部", reader.GetOU(false));
            Assert.Equal("加密单位", reader.GetO(false));
            Assert.Equal("海淀", reader.GetL(false));
            Assert.Equal("CN", reader.GetC(false));
            Assert.Equal(enc.NotBefore.ToLocalTime(), Convert.ToDateTime(reader.GetStartTime(false)));

            KeyManager.Instance.CloseDevice();
            Assert.Null(KeyManager.Instance.KeyReader);
        }

        [Fact]
        public void ChineseApplicationAndContainerNamesOpen()
        {
            // Non-ASCII application and container names in key.ini must still open, and GetAppName
            // returns the name exactly as written.
            Token.Set("app", "应用一");
            Token.Set("container", "签名容器");
            Open();
            Assert.Equal("应用一", KeyManager.Instance.GetAppName());
            KeyManager.Instance.CloseDevice();
        }

        [Fact]
        public void EncryptionCertificateAloneIsNotShownAsTheSignCertificate()
        {
            // With only an encryption certificate on the key, IsCerList answers false, because a
            // sign certificate is needed for it to count.
            Token.Write("enc.cer", TestPki.Issue(TestPki.NewKeys(true).Public, Subject).GetEncoded());
            Open();
            Assert.False(KeyManager.Instance.IsCerList());
            KeyManager.Instance.CloseDevice();
        }

        [Fact]
        public void NoKeyInsertedIsNoDevice()
        {
            // With no folder there is no key, so OpenDevice answers a non-zero code and both state
            // checks answer false.
            Directory.Delete(dir, true);

            Assert.NotEqual(0u, KeyManager.Instance.OpenDevice());
            Assert.False(KeyManager.Instance.IsDeviceState());
            Assert.False(KeyManager.Instance.IsCerList());
        }

        [Fact]
        public void WrongPinLowersTheRetryCountUntilLockedAndTheAdminPinUnblocks()
        {
            Open();
            uint retry;

            // A wrong PIN leaves 5 tries, and the right one then brings the count back to 6.
            Assert.False(Verify("000000", out retry));
            Assert.Equal(5u, retry);
            Assert.False(KeyManager.Instance.IsPINLocked());
            Assert.True(Verify("111111", out retry));
            Assert.Equal(6u, retry);

            // With one try left, a wrong PIN brings the count to 0 and locks the PIN, after which
            // even the right PIN is refused.
            Token.Set("userRetry", "1");
            Assert.False(Verify("000000", out retry));
            Assert.Equal(0u, retry);
            Assert.False(Verify("111111", out retry));
            Assert.True(KeyManager.Instance.IsPINLocked());

            // A wrong admin PIN fails to unblock and leaves 5 admin tries. The right admin PIN
            // unblocks the key and sets the user PIN to 222222, which then verifies.
            Assert.NotEqual(0u, KeyManager.Instance.UnblockPIN(new StringBuilder("000000"), new StringBuilder("222222"), ref retry));
            Assert.Equal(5u, retry);
            Assert.Equal(0u, KeyManager.Instance.UnblockPIN(new StringBuilder("888888"), new StringBuilder("222222"), ref retry));
            Assert.False(KeyManager.Instance.IsPINLocked());
            Assert.True(Verify("222222", out retry));
            KeyManager.Instance.CloseDevice();
        }
    }
}
