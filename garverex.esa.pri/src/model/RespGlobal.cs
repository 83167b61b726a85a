/*
 * The core's answer to a certificate parse: the certificate and where its key lives.
 */
using garverex.esa.pri.model.global;

namespace garverex.esa.pri.model.resp.global
{
    public class ParseCertResp
    {
        public JMCertInfo certInfo;
    }
}
