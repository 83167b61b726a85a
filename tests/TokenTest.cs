using System;
using System.IO;
using garverex.esa.pri;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A test on a token folder of its own: an inserted key "Longmai GM3000" whose SKF store is
    /// "Longmai", with the application "APP1", the container "c1" and PIN retry counts of 6.
    /// It sets CLIENTTOOL_TOKEN, so its test classes go in the collection "token".
    /// </summary>
    public abstract class TokenTest : IDisposable
    {
        protected const String Subject = "CN=张三,O=测试单位,C=CN";
        protected readonly String dir = Path.Combine(Path.GetTempPath(), "token-" + Guid.NewGuid().ToString("N"));
        private readonly String oldToken = Environment.GetEnvironmentVariable("CLIENTTOOL_TOKEN");

        protected TokenTest()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("CLIENTTOOL_TOKEN", dir);
            Token.Set("name", "Longmai GM3000");
            Token.Set("app", "APP1");
            Token.Set("provider", "Longmai");
            Token.Set("container", "c1");
            Token.Set("maxRetry", "6");
            Token.Set("userRetry", "6");
            Token.Set("adminRetry", "6");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CLIENTTOOL_TOKEN", oldToken);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>A sign certificate with its key, as an earlier install left them on the key.</summary>
        protected static X509Certificate PutSignCert(bool sm2)
        {
            AsymmetricCipherKeyPair keys = TestPki.NewKeys(sm2);
            Token.Write("sign.key", PrivateKeyInfoFactory.CreatePrivateKeyInfo(keys.Private).GetDerEncoded());
            X509Certificate cert = TestPki.Issue(keys.Public, Subject);
            Token.Write("sign.cer", cert.GetEncoded());
            return cert;
        }

        /// <summary>A certificate request from its base64, checked to be well signed.</summary>
        protected static Pkcs10CertificationRequest Request(String b64)
        {
            var request = new Pkcs10CertificationRequest(Convert.FromBase64String(b64));
            Assert.True(request.Verify());
            return request;
        }
    }
}
