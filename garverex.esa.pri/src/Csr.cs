using System;
using garverex.esa.pri;

namespace garverex.esa.pub
{
    /// <summary>
    /// One certificate request (PKCS#10) made on a key store.
    /// </summary>
    public class Csr
    {
        private InnerCsrInfo innerCsrInfo;

        internal Csr(InnerCsrInfo innerCsrInfo)
        {
            this.innerCsrInfo = innerCsrInfo;
        }

        public String toBase64()
        {
            return innerCsrInfo.b64();
        }
    }
}
