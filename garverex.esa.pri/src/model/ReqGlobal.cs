using System;

namespace garverex.esa.pri.model.req.global
{
    /// <summary>Read a certificate (inType: CoreBrg.IO_* flags) and find its private key.</summary>
    public class ParseCertReq
    {
        public int inType;
        public String inParam;
    }
}
