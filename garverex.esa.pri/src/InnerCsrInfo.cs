/*
 * Wraps a CSR record returned by the bridge and hands out its Windows-style subject DN and its
 * Base64 encoding straight from that record.
 */
using System;
using garverex.esa.pri;
using garverex.esa.pub;
using garverex.esa.pri.model.global;
using garverex.esa.pri.model.req.skf;
using garverex.esa.pri.model.resp.skf;
using garverex.esa.pri.model.req.win;
using garverex.esa.pri.model.resp.win;

namespace garverex.esa.pri
{
	class InnerCsrInfo 
	{    
		private JMCsrInfo jmCsrInfo;

		public InnerCsrInfo(JMCsrInfo jmCsrInfo)
		{
			this.jmCsrInfo = jmCsrInfo;
		}

		public String subject()
		{
			return jmCsrInfo.subject.winDn;
		}

		public String b64()
		{
			return jmCsrInfo.b64;
		}
	}
}
